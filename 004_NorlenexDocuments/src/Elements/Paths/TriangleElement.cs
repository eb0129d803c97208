/*
 * A triangle with one edit point at the middle, 0.5, and a corner radius that starts at 0.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 三角形
    /// </summary>
    public class TriangleElement : PathWithEditPoint
    {
        public TriangleElement()
        {
            this.EditPointPercent = 0.5;
        }

        /// <summary>
        /// 角的弧度
        /// </summary>
        public double CornerRadius { get; set; }
        
    }
}
