using System.Xml.Serialization;
using Norlenex.Document.Views;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 路径类元素
    /// </summary>
    public abstract class PathElement : DocumentElement
    {

        /// <summary>
        /// 线宽
        /// </summary>
        public double StrokeThickness { get; set; }

        /// <summary>
        /// 是否填充
        /// </summary>
        public bool IsFill { get; set; }

        /// <summary>
        /// 线条类型
        /// </summary>
        public LineType LineType { get; set; }

        /// <summary>
        /// 虚线外观使用
        /// </summary>
        public double DashSpace { get; set; }

        /// <summary>
        /// 拖拽时等比缩放
        /// </summary>
        public bool LockAspectRatio { get; set; }

        /// <summary>
        /// Defaults to false, unlike IsCarve, which DocumentElement sets to true.
        /// </summary>
        public bool IsCarvingPath
        {
            get;
            set;
        }
    }
}
