/*
 * EAN-8 plus a two-digit supplement. The text is 10 digits, and its first 8 must form a valid
 * EAN-8; the base class splits MainText and Supplement at that point.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    /// <summary>
    /// EAN8码扩展2位码
    /// </summary>
    public class EAN8_2ViewModel : BarCodeWithSupplementViewModel
    {

        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_EAN8FillTwo;
            }
        }

        public override string DefaultText
        {
            get
            {
                return "1234567012";
            }
        }
        /// <summary>
        /// Checks run in order: digits only, length exactly 10, then EAN8 on the first 8. The
        /// length test guards Substring. For example, "1234567012" splits into "12345670" and "12".
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (!base.IsValid)
                {
                    return false;
                }
                if (Parent.Text.Length != (MainTextLength + 2))
                {
                    return false;
                }
                return new EAN8(Parent.Text.Substring(0,MainTextLength)).IsValid();
            }
        }

        #endregion
        public override int MainTextLength
        {
            get { return 8; }
        }
    }
}
