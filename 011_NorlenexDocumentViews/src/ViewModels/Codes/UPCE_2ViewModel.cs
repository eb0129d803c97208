/*
 * Validates UPC-E text with a two-digit supplement. The text must be all digits and exactly
 * MainTextLength + 2 = 10 long, with the first 8 digits accepted by the UPCE encoder.
 * MainCodeSystem names UPC_E for the main part.
 */
using Avalonia.Media;
using Codes;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// UPCE_2码的ViewModel
    /// </summary>
    public class UPCE_2ViewModel: BarCodeWithSupplementViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.UPC_E_2;
        protected override BarCodeSystem MainCodeSystem => Norlenex.BarCodes.BarCodeSystem.UPC_E;
        public override int MainTextLength => 8;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "0123456512";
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
                // The default "0123456512" splits into main "01234565" and supplement "12". Inputs
                // of 9 or 11 digits fail here.
                if (Parent.Text.Length != MainTextLength + 2)
                {
                    return false;
                }

                // Only the eight main digits are checked by UPCE.
                return new UPCE(Parent.Text.Substring(0, MainTextLength)).IsValid();
            }
        }
    }
}
