/*
 * UPC-A plus a two-digit supplement. The text is 14 digits, and its first 12 must form a valid
 * UPC-A; the base class splits MainText and Supplement at that point.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    /// <summary>
    /// UPCA码扩展2位码
    /// </summary>
    public class UPCA_2ViewModel : BarCodeWithSupplementViewModel
    {

        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_UPCAFillTwo;
            }
        }

        public override string DefaultText
        {
            get
            {
                return "12345678000212";
            }
        }

        /// <summary>
        /// Checks run in order: digits only, length exactly 14, then UPCA on the first 12. The
        /// length test guards Substring. For example, "12345678000212" splits into "123456780002"
        /// and "12".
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
                return new UPCA(Parent.Text.Substring(0,MainTextLength)).IsValid();
            }
        }

        #endregion
        public override int MainTextLength
        {
            get { return 12; }
        }
    }
}
