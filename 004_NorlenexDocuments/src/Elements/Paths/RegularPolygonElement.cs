/*
 * A regular polygon that starts as a triangle with a locked aspect ratio. PointCount sets the
 * number of corners, 3 by default, and Strech picks an optional one-direction stretch, None by
 * default.
 */
using System.Windows;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 规则多边形
    /// </summary>
    public class RegularPolygonElement : PathElement
    {
        public RegularPolygonElement()
        {
            PointCount = 3;
            Strech = Strech.None;
            LockAspectRatio = true;
        }

        /// <summary>
        /// 多边形角个数
        /// </summary>
        public int PointCount { get; set; }

        /// <summary>
        /// 单方向拉伸
        /// </summary>
        public Strech Strech
        {
            get;
             
            set;
        }
    }
}
