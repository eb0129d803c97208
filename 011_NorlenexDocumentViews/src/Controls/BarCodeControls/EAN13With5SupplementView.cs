/*
 * Supplies the five-digit supplement encoder to the EAN-13 supplement base, which calls
 * GetSupplement whenever SupplementText is re-encoded.
 */
using Norlenex.Document.Views.Controls.BarCodeControls;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;


namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class EAN13With5SupplementView : EAN13WithSupplementViewBase
    {
        protected override EANSupplementBase GetSupplement(string text)
        {
            return new EANSupplement5(text);
        }
    }
}
