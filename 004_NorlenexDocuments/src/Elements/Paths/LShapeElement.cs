/*
 * An L shape whose two edit points start at 0.375 and 0.625, placed symmetrically about the
 * middle.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// L形
    /// </summary>
    public class LShapeElement : PathWithTwoEditPoint
    {
        public LShapeElement()
        {
            this.EditPoint1Percent = 0.375;//根据横纵坐标轴计算，横坐标轴靠近外侧边向内缩5%，因此为0.375
            this.EditPoint2Percent = 0.625;
        }
    }
}
