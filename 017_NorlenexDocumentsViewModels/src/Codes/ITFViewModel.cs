/*
 * ITF view model using BarCode_ITF, with validity and default text taken from its geometry-based
 * base classes.
 */
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class ITFViewModel : DefaultBarCodeDetailViewModel
    {
        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_ITF;
            }
        }
    }
}
