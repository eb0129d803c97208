/*
 * Code 128B keeps the inherited default text and factory rendering, using BarCode_Code128B. Unlike
 * Code128ViewModel, it counts as valid exactly when a geometry was produced.
 */
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class Code128BViewModel : Code128ViewModel
    {
        #region Overrides of Code128ViewModel

        public override bool IsValid
        {
            get
            {
                return this.Geometry != null;
            }
        }

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_Code128B;
            }
        }
        #endregion
    }
}
