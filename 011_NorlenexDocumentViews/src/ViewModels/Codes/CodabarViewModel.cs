/*
 * Codabar detail: reports the Codabar system and a default text with letter start and stop
 * characters. Everything else is inherited.
 */
namespace Norlenex.Document.Views.ViewModels.Codes
{
    public class CodabarViewModel : DefaultBarCodeDetailViewModel
    {
        public override string DefaultText
        {
            get { return "A12345678A"; }
        }
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem
        {
            get
            {
                return Norlenex.BarCodes.BarCodeSystem.Codabar;
            }
        }
    }
}
