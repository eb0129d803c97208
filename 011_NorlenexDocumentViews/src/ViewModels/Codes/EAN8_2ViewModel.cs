/*
 * Validates EAN-8 text with a two-digit supplement. The string must be all digits and exactly 10
 * long, and only the first 8 digits go to the EAN8 encoder's check. MainCodeSystem and
 * MainTextLength identify EAN_8 and its eight-digit main part.
 */
using Avalonia.Media;
using Codes;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// EAN8_2码的ViewModel
    /// 总长度=12*1+5=17
    /// </summary>
    public class EAN8_2ViewModel: BarCodeWithSupplementViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.EAN_8_2;
        protected override BarCodeSystem MainCodeSystem => Norlenex.BarCodes.BarCodeSystem.EAN_8;
        public override int MainTextLength => 8;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "1234567012";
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
                // The default "1234567012" is 10 digits: "12345670" plus supplement "12". Inputs
                // of 9 or 11 digits fail here.
                if (Parent.Text.Length != MainTextLength + 2)
                {
                    return false;
                }

                return new EAN8(Parent.Text.Substring(0, MainTextLength)).IsValid();
            }
        }
    }
}
