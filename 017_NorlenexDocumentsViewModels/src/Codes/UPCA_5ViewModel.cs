/*
 * UPC-A with a five-digit supplement. Validity requires 17 digits whose first 12 pass the UPCA
 * check, and the base class splits the text there into MainText and Supplement.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class UPCA_5ViewModel : BarCodeWithSupplementViewModel
    {

        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_UPCAFillFive;
            }
        }
        public override string DefaultText
        {
            get
            {
                return "12345678000212345";
            }
        }
        /// <summary>
        /// Length is tested before Substring, so a 16-digit input returns false instead of
        /// throwing. Non-digit text fails earlier, in the base check.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (!base.IsValid)
                {
                    return false;
                }
                if (Parent.Text.Length != (MainTextLength + 5))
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
