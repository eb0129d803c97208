using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 带内部编辑点的图形
    /// </summary>
    public abstract class PathWithEditPoint : PathElement
    {
        /// <summary>
        /// 编辑点的位置百分比
        /// </summary>
        public double EditPointPercent { get; set; }
    }
}
