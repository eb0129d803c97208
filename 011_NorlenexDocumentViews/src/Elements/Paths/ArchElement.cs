/*
 * Arc that adds an inner scale, set to 0.66 by default.
 */
namespace Norlenex.Document.Views.Elements.Paths;

public class ArchElement : ArcElement
{
    public ArchElement()
    {
        InnerScale = 0.66d;
    }
    public double InnerScale { get; set; }
}
