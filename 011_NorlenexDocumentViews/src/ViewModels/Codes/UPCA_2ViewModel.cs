/*
 * Validates UPC-A text with a two-digit supplement. The text must be all digits and exactly 14
 * characters, and its first 12 digits must pass the UPCA encoder. MainCodeSystem and
 * MainTextLength identify UPC_A and its twelve-digit main part.
 */
using Avalonia.Media;
using Codes;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// UPCA_2码的ViewModel
    /// 总长度=135+17=152
    /// </summary>
    public class UPCA_2ViewModel: BarCodeWithSupplementViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.UPC_A_2;
        protected override BarCodeSystem MainCodeSystem => Norlenex.BarCodes.BarCodeSystem.UPC_A;
        public override int MainTextLength => 12;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "12345678000212";
        /// <summary>
        /// 是否有效
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (!IsDigitString(Parent?.Text))
                {
                    return false;
                }
                // The default "12345678000212" splits into main "123456780002" and supplement
                // "12". Any other length fails before the encoder is built.
                if (Parent.Text.Length != MainTextLength + 2)
                {
                    return false;
                }

                // Only the main part reaches UPCA; the supplement is checked only for being
                // digits.
                return new UPCA(Parent.Text.Substring(0, MainTextLength)).IsValid();
            }
        }
    }
}
