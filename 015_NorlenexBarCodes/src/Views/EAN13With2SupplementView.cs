/*
 * Supplies EANSupplement2Encoder as the supplement encoder for the EAN-13 view. The base class
 * asks for a new encoder on each SupplementText change and stores its output in SupplementBars.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using Norlenex.BarCodes.Encoders;

    public class EAN13With2SupplementView : EAN13WithSupplementViewBase
    {
        static EAN13With2SupplementView()
        {
            // Own style key, so a style can target this view apart from other EAN-13 views.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EAN13With2SupplementView), new FrameworkPropertyMetadata(typeof(EAN13With2SupplementView)));
        }

        protected override EANSupplementBaseEncoder GetSupplementEncoder(string text)
        {
            return new EANSupplement2Encoder
            {
                Text = text
            };
        }
    }
}
