/*
 * A UPC-A view whose supplement text goes to a new EANSupplement5Encoder every time it changes;
 * its static constructor makes WPF use a style keyed by this exact type.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;
    public class UPCAWith5SupplementView : UPCAWithSupplementViewBase
    {
        static UPCAWith5SupplementView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UPCAWith5SupplementView), new FrameworkPropertyMetadata(typeof(UPCAWith5SupplementView)));
        }

        protected override EANSupplementBaseEncoder GetSupplementEncoder(string text)
        {
            return new EANSupplement5Encoder { Text = text };
        }
    }
}
