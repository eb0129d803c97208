/*
 * A UPC-E view whose supplement text is encoded by a new EANSupplement2Encoder on each change; its
 * static constructor makes WPF use the style keyed by this type.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;
    public class UPCEWith2SupplementView : UPCEWithSupplementViewBase
    {
        static UPCEWith2SupplementView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UPCEWith2SupplementView), new FrameworkPropertyMetadata(typeof(UPCEWith2SupplementView)));
        }

        protected override EANSupplementBaseEncoder GetSupplementEncoder(string text)
        {
            return new EANSupplement2Encoder { Text = text };
        }
    }
}
