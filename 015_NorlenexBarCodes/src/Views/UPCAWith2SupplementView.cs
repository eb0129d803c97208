/*
 * A UPC-A view whose supplement text is encoded by a new EANSupplement2Encoder on each change; its
 * static constructor makes WPF use a style keyed by this type.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;
    public class UPCAWith2SupplementView : UPCAWithSupplementViewBase
    {
        static UPCAWith2SupplementView()
        {
           DefaultStyleKeyProperty.OverrideMetadata(typeof(UPCAWith2SupplementView), new FrameworkPropertyMetadata(typeof(UPCAWith2SupplementView)));
        }

        protected override EANSupplementBaseEncoder GetSupplementEncoder(string text)
        {
            return new EANSupplement2Encoder { Text = text };
        }
    }
}
