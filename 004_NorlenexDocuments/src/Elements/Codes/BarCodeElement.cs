/*
 * A one-dimensional barcode element that reuses TextElement's text and font properties for its
 * content and caption. It adds the symbology and the caption's position. New instances start as
 * Code 128 with the text at the bottom.
 */
using Norlenex.BarCodes;
using Norlenex.Document.Views.Elements;

namespace Norlenex.Documents.Elements.Codes
{
    /// <summary>
    /// 一维码
    /// </summary>
    public class BarCodeElement : TextElement
    {
        public BarCodeElement()
        {
            TextPosition = TextPosition.Bottom;
            System = BarCodeSystem.Code_128;
        }

        /// <summary>
        /// 一维码类型
        /// </summary>
        public BarCodeSystem System
        {
            get;
            set;
        }

        /// <summary>
        /// 文本位置
        /// </summary>
        public TextPosition TextPosition
        {
            get;
            set;
        }
    }


}
