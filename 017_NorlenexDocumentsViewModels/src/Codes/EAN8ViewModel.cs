/*
 * EAN-8 view model with no geometry of its own. Validity is delegated entirely to the EAN8 class
 * for the full parent text, and the default text is an 8-digit sample.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class EAN8ViewModel : BarCodeDetailViewModel
    {

        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_EAN8;
            }
        }
        public override string DefaultText
        {
            get
            {
                return "12345670";
            }
        }
        public override bool IsValid
        {
            get
            {
                return new EAN8(Parent.Text).IsValid();
            }
        }
        #endregion
    }
}
