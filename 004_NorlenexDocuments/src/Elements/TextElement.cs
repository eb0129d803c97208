using System.Windows;

namespace Norlenex.Documents.Elements
{
    public class TextElement : DocumentElement
    {
        /// <summary>
        /// Font size defaults to 12, which has a C12 entry in FontSizes; an empty FontFamily means
        /// no font has been chosen.
        /// </summary>
        public TextElement()
        {
            this.FontSize = 12;
            this.FontFamily = string.Empty;
            // Text is top-aligned by default; TextAlignment is left at its enum default.
            this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        }
        /// <summary>
        /// 内容
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// 字体大小
        /// </summary>
        public double FontSize { get; set; }
        /// <summary>
        /// 字体名称
        /// </summary>
        public string FontFamily { get; set; }
        /// <summary>
        /// 水平对齐方式
        /// </summary>
        public TextAlignment TextAlignment { get; set; }
        /// <summary>
        /// 垂直对齐方式
        /// </summary>
        public VerticalAlignment VerticalAlignment { get; set; }
        /// <summary>
        /// 是否倾斜
        /// </summary>
        public bool IsItalics { get; set; }
        /// <summary>
        /// 是否下划线
        /// </summary>
        public bool IsUnderline { get; set; }
        /// <summary>
        /// 是否为粗体
        /// </summary>
        public bool IsBold { get; set; }
        /// <summary>
        /// 中划线
        /// </summary>
        public bool IsStrikethrough { get; set; }
        /// <summary>
        /// 字间距
        /// </summary>
        public double CharacterSpacing { get; set; }
        /// <summary>
        /// 行间距
        /// </summary>
        public double LineSpacing { get; set; }
        /// <summary>
        /// 是否填充文本内部
        /// </summary>
        public bool IsFill { get; set; }
        /// <summary>
        /// 文本方向
        /// </summary>
        public Utils.TextDirection TextDirection { get; set; }
    }
}
