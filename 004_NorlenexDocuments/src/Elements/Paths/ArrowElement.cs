/*
 * An arrow shape controlled by two fractions: the head starts at 0.3 and the body at 0.5, both
 * documented as relative to the total height. Direction starts at its enum's zero value.
 */
using System.Xml.Serialization;
using System.Windows;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 箭头
    /// </summary>
    public class ArrowElement : PathElement
    {
        public ArrowElement()
        {
            HeaderHeightPercent = 0.3;
            BodyWidthPercent = 0.5;
        }

        /// <summary>
        /// 箭头方向
        /// </summary>
        public ArrowDirection Direction { get; set; }

        /// <summary>
        /// 箭头高度占总高度的相对值
        /// </summary>
        public double HeaderHeightPercent { get; set; }

        /// <summary>
        /// 箭尾宽度占总高度的相对值
        /// </summary>
        public double BodyWidthPercent { get; set; }

    }

}
