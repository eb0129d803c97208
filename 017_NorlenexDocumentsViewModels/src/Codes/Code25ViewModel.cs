/*
 * Uses Barcode_Code25Unchecked and inherits the digits-only validity and the default text from
 * BarCodeDetailViewModel.
 */
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class Code25ViewModel : BarCodeDetailViewModel
    {
        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.Barcode_Code25Unchecked;
            }
        }
    }

}
