/*
 * Supplies EANSupplement5Encoder as the supplement encoder for the EAN-8 view, used on each
 * SupplementText change to fill SupplementBars.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using Norlenex.BarCodes.Encoders;

    public class EAN8With5SupplementView : EAN8WithSupplementView
    {
        static EAN8With5SupplementView()
        {
            // Own style key, so a style can target this view apart from other EAN-8 views.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EAN8With5SupplementView), new FrameworkPropertyMetadata(typeof(EAN8With5SupplementView)));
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
