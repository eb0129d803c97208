/*
 * EAN-13 with a five-digit supplement. Validity requires 18 digits whose first 13 pass the EAN13
 * check, and the base class splits the text there into MainText and Supplement.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class EAN13_5ViewModel : BarCodeWithSupplementViewModel
    {

        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_EAN13FillFive;
            }
        }

        public override string DefaultText
        {
            get
            {
                return "123456780000412345";
            }
        }

        /// <summary>
        /// Length is tested before Substring, so a 17-digit input returns false instead of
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
