using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 带有两个内部编辑点的图形
    /// </summary>
    public abstract class PathWithTwoEditPoint : PathElement
    {
        /// <summary>
        /// 左右两边的过度点比例
        /// </summary>
        public double EditPoint1Percent { get; set; }

        /// <summary>
        /// 上下两边的过度点比例
        /// </summary>
        public double EditPoint2Percent { get; set; }
    }
}
