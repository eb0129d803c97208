/*
 * Code 25 view that re-encodes Text into Bars on each text change.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using Norlenex.BarCodes.Encoders;

    public class Code25View : BarViewBase
    {
        static Code25View()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Code25View), new FrameworkPropertyMetadata(typeof(Code25View)));
        }

        protected override void OnTextChanged()
        {
            base.OnTextChanged();
            // Cleared first, so text the encoder rejects leaves no bars from an earlier value.
            Bars = null;

            Code25Encoder encoder = new Code25Encoder
            {
                Text = Text
            };
            if (encoder.IsValid())
            {
                Bars = encoder.Encode();
            }
        }
    }
}
