/*
 * Renders Code 128 in character set A. Validity starts from the parent class rule, which requires
 * non-empty text with every character below 128, and additionally rejects lowercase a–z. Only text
 * that passes reaches the Code128 encoder, and its bit matrix is converted to a path geometry.
 */
using Avalonia.Media;
using Codes;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// Code 128A码的ViewModel
    /// </summary>
    public class Code128AViewModel : Code128ViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override BarCodeSystem CodeSystem => BarCodeSystem.Code_128A;

        public override Geometry GetGeometry()
        {
            // Invalid text returns null before any encoder is built.
            if (!IsValid)
            {
                return null;
            }

            var charSet = Code128CharSet.A;

            // 创建条形码编码器
            var code128 = new Code128(Parent.Text)
            {
                CharSet = charSet
            };
            var data = code128.Encode();

            return new BitMatrixToPathGeometryConverter().ToPathGeometry(data);
        }

        /// <summary>
        /// 判断字符是否有效
        /// </summary>
        public override bool IsValid
        {
            get
            {
                var isValid = base.IsValid;
                if (!isValid)
                {
                    return false;
                }
                string str = Parent.Text;
                foreach (var c in str)
                {
                    // Only ASCII lowercase is refused. For example, "ABC123" passes, while "Abc"
                    // fails at 'b'.
                    if (c >= 'a' && c <= 'z')
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
