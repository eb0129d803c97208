/*
 * Supplies the two-digit supplement encoder to the EAN-13 supplement base, which calls
 * GetSupplement whenever SupplementText is re-encoded.
 */
using Norlenex.Document.Views.Controls.BarCodeControls;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;


namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class EAN13With2SupplementView: EAN13WithSupplementViewBase
    {
        protected override EANSupplementBase GetSupplement(string text)
        {
            return new EANSupplement2(text);
        }
    }
}
