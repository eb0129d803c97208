/*
 * Supplies EANSupplement5Encoder as the supplement encoder for the EAN-13 view. The base class
 * asks for a new encoder on each SupplementText change and stores its output in SupplementBars.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using Norlenex.BarCodes.Encoders;

    public class EAN13With5SupplementView : EAN13WithSupplementViewBase
    {
        static EAN13With5SupplementView()
        {
            // Own style key, so a style can target this view apart from other EAN-13 views.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EAN13With5SupplementView), new FrameworkPropertyMetadata(typeof(EAN13With5SupplementView)));
        }

        protected override EANSupplementBaseEncoder GetSupplementEncoder(string text)
        {
            return new EANSupplement5Encoder
            {
                Text = text
            };
        }
    }
}
