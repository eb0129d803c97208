/*
 * A T shape whose two edit points both start at 1/3.0; the 3.0 makes the division floating-point,
 * since integer 1/3 would give 0.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// T形
    /// </summary>
    public class TShapeElement : PathWithTwoEditPoint
    {
        public TShapeElement()
        {
            this.EditPoint1Percent = 1/3.0;
            this.EditPoint2Percent = 1/3.0;
        }
    }
}
