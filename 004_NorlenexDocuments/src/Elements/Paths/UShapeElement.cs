/*
 * A U shape with edit points at 0.25 and 0.75, symmetric about the middle.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    public class UShapeElement : PathWithTwoEditPoint
    {
        public UShapeElement()
        {
            this.EditPoint1Percent = 0.25;
            this.EditPoint2Percent = 0.75;
        }
    }
}
