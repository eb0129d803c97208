/*
 * ITF-14 view model that is valid whenever BarCodeFactory builds a geometry for BarCode_ITF14. Its
 * default text has 13 digits.
 */
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class ITF14ViewModel : DefaultBarCodeDetailViewModel
    {
        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_ITF14;
            }
        }
        public override string DefaultText
        {
            get
            {
                return "1234567890123";
            }
        }
    }
}
