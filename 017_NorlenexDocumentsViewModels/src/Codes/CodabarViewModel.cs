/*
 * Codabar variant of the geometry-based view model. It renders BarCode_Codabar and is valid
 * whenever that rendering succeeds. Its default text starts and ends with a letter.
 */
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class CodabarViewModel : DefaultBarCodeDetailViewModel
    {
        #region Overrides of DefaultBarCodeDetailViewModel

        public override string DefaultText
        {
            get { return "A12345678A"; }
        }

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_Codabar;
            }
        }

        #endregion
    }
}
