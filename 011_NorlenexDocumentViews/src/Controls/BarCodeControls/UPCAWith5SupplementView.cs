/*
 * Supplies the five-digit supplement encoder to the UPC-A supplement base, which calls
 * GetSupplement whenever SupplementText is re-encoded.
 */
using Norlenex.Document.Views.Controls.BarCodeControls;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;


namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class UPCAWith5SupplementView : UPCAWithSupplementViewBase
    {
        protected override EANSupplementBase GetSupplement(string text)
        {
            return new EANSupplement5(text);
        }
    }
}
