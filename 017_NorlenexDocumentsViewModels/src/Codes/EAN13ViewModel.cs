/*
 * EAN-13 view model with no geometry of its own. Validity is delegated entirely to the EAN13 class
 * for the full parent text, and the default text is a 13-digit sample.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class EAN13ViewModel : BarCodeDetailViewModel
    {

        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_EAN13;
            }
        }
        public override string DefaultText
        {
            get
            {
                return "1234567800004";
            }
        }
        public override bool IsValid
        {
            get
            {
                return new EAN13(Parent.Text).IsValid();
            }
        }
        #endregion
    }
}
