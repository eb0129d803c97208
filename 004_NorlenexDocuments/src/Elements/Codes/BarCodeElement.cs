using Codes.BarCodes;

namespace Norlenex.Documents.Elements.Codes
{
    /// <summary>
    /// 一维码
    /// </summary>
    public class BarCodeElement : TextElement
    {
        /// <summary>
        /// Defaults to Code128 with the human-readable text centred below the bars.
        /// </summary>
        public BarCodeElement()
        {
            TextPosition = TextPosition.BelowCenter;
            System = BarCodeSystem.Code128;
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
