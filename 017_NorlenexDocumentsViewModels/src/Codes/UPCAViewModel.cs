/*
 * UPC-A view model with no geometry of its own. Validity is delegated entirely to the UPCA class
 * for the full parent text, and the default text is a 12-digit sample.
 */
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class UPCAViewModel : BarCodeDetailViewModel
    {
        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_UPCA;
            }
        }
        public override string DefaultText
        {
            get
            {
                return "123456780002";
            }
        }
        
        public override bool IsValid
        {
            get
            {
                return new UPCA(Parent.Text).IsValid();
            }
        }
        #endregion
    }
}
