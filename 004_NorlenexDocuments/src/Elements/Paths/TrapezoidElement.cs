/*
 * A trapezoid whose two edit points start at 0.2 and 0.8, symmetric about the middle.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 梯形
    /// </summary>
    public class TrapezoidElement : PathWithTwoEditPoint
    {
        public TrapezoidElement ()
        {
            this.EditPoint1Percent = 0.2;
            this.EditPoint2Percent = 0.8;
        }
    }
}
