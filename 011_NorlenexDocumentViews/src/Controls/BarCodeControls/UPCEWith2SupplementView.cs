/*
 * Supplies the two-digit supplement encoder to the UPC-E supplement base, which re-encodes with it
 * on each supplement change.
 */
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;
namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class UPCEWith2SupplementView : UPCEWithSupplementViewBase
    {
        protected override EANSupplementBase GetSupplement(string text)
        {
            return new EANSupplement2(text);
        }
    }
}
