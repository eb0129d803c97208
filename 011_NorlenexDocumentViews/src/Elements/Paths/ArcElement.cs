/*
 * Path element with start and end angles and a locked aspect ratio by default.
 */
using Norlenex.Documents.Elements.Paths;
namespace Norlenex.Document.Views.Elements.Paths;

public class ArcElement : PathElement
{
    public ArcElement()
    {
        LockAspectRatio = true;
    }
    public double StartAngle { get; set; }
    public double EndAngle { get; set; }
}
