/*
 * A text element that is carved by default and has a WidenThickness of 2, which is used when a
 * font has no valid glyph.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements
{
    /// <summary>
    /// Textpath元素不能直接保存为xml格式, 必须先转为PathElement
    /// </summary>
    public class TextPathElement : TextElement
    {
        public TextPathElement()
        {
            WidenThickness = 2;
            this.IsCarve = true;
        }
        /// <summary>
        /// 当在字体文件中找不到有效字形时, 按其比例增大的值
        /// </summary>
        public double WidenThickness
        {
            get;
            set;
        }

    }
}
