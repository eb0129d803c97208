/*
 * The rectangle base shared by brackets and corner masks. It has rounded corners by default, and
 * its radius stays 0 until set. Subclasses switch the corner type in their own constructors.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 矩形
    /// </summary>
    public class RectangleElement : PathElement, IHasConerType
    {
        public RectangleElement()
        {
            CornerType = CornerType.Round;
        }
        /// <summary>
        /// 角的弧度
        /// </summary>
        public double CornerRadius { get; set; }

        /// <summary>
        /// 角的类型
        /// </summary>
        public CornerType CornerType { get; set; }
    }

    

}
