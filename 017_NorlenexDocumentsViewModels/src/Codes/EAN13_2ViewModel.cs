/*
 * EAN-13 plus a two-digit supplement. The text is 15 digits, and its first 13 must form a valid
 * EAN-13; the base class splits MainText and Supplement at that point.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    /// <summary>
    /// EAN13码扩展2位码
    /// </summary>
    public class EAN13_2ViewModel : BarCodeWithSupplementViewModel
    {

        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_EAN13FillTwo;
            }
        }

        public override string DefaultText
        {
            get
            {
                return "123456780000412";
            }
        }

        /// <summary>
        /// Checks run in order: digits only, length exactly 15, then EAN13 on the first 13. The
        /// length test comes first, so Substring never sees short text. For example,
        /// "123456780000412" splits into "1234567800004" and "12".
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
                return new EAN13(Parent.Text.Substring(0,MainTextLength)).IsValid();
            }
        }

        #endregion
        public override int MainTextLength
        {
            get { return 13; }
        }
    }
}
