/*
 * Validates EAN-13 text that carries a two-digit supplement. The whole string must be digits and
 * exactly MainTextLength + 2 long, and its first 13 digits must satisfy the EAN13 encoder. The
 * supplement digits get no check beyond being digits. MainCodeSystem names EAN_13 as the system of
 * the main part.
 */
using Avalonia.Media;
using Codes;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// EAN13_2码的ViewModel
    /// 总长度=1+6+5+1+6+2=21mm
    /// </summary>
    public class EAN13_2ViewModel : BarCodeWithSupplementViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.EAN_13_2;
        protected override BarCodeSystem MainCodeSystem => Norlenex.BarCodes.BarCodeSystem.EAN_13;
        public override int MainTextLength => 13;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "123456780000412";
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
                // The default "123456780000412" is 15 digits: main "1234567800004" and supplement
                // "12".
                if (Parent.Text.Length != MainTextLength + 2)
                {
                    return false;
                }

                return new EAN13(Parent.Text.Substring(0, MainTextLength)).IsValid();
            }
        }
    }
}
