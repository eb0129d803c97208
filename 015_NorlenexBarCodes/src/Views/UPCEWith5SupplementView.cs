/*
 * A UPC-E view that gives a new EANSupplement5Encoder the supplement text on each change; its
 * static constructor makes WPF look up a style keyed by this type.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;
    public class UPCEWith5SupplementView : UPCEWithSupplementViewBase
    {
        static UPCEWith5SupplementView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UPCEWith5SupplementView), new FrameworkPropertyMetadata(typeof(UPCEWith5SupplementView)));
        }

        protected override EANSupplementBaseEncoder GetSupplementEncoder(string text)
        {
            return new EANSupplement5Encoder { Text = text };
        }
    }
}
