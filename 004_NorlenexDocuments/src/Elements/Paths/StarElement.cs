/*
 * A star with five outer points, its inner part at half scale and a locked aspect ratio. Its
 * PointCount is its own property, separate from RegularPolygonElement's.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 星形
    /// </summary>
    public class StarElement: PathWithInnerPart
    {
        public StarElement()
        {
            this.InnerScale = 0.5;
            this.PointCount = 5;
            this.LockAspectRatio = true;
        }

        /// <summary>
        /// 外部尖角个数
        /// </summary>
        public int PointCount
        {
            get;
            set;
        }
    }
}
