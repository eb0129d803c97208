/*
 * Supplies the two-digit supplement encoder to the EAN-8 supplement view, which re-encodes with it
 * on each supplement change.
 */
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class EAN8With2SupplementView : EAN8WithSupplementView
    {
        protected override EANSupplementBase GetSupplement(string text)
        {
            return new EANSupplement2(text);
        }
    }
}
