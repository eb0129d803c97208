/*
 * EAN-8 with a five-digit supplement. Validity requires 13 digits whose first 8 pass the EAN8
 * check, and the base class splits the text there into MainText and Supplement.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class EAN8_5ViewModel : BarCodeWithSupplementViewModel
    {

        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_EAN8FillFive;
            }
        }

        public override string DefaultText
        {
            get
            {
                return "1234567012345";
            }
        }

        /// <summary>
        /// Length is tested before Substring, so a 12-digit input returns false instead of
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
