using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 存在内部拖拽变形的图形
    /// </summary>
    public abstract class PathWithInnerPart : PathElement
    {
        /// <summary>
        /// 内部图形大小
        /// </summary>
        public double InnerScale { get; set; }
    }
}
