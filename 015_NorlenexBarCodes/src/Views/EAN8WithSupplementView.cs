/*
 * Adds a supplement barcode to the EAN-8 view. SupplementText has its own change callback,
 * separate from Text. The callback builds an encoder through the abstract GetSupplementEncoder and
 * stores the encoded pattern in SupplementBars, or null when the encoder rejects the text.
 * Subclasses only decide which encoder to return.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using Norlenex.BarCodes.Encoders;

    public abstract class EAN8WithSupplementView : EAN8View
    {
        /// <summary>
        /// Defaults to the empty string; the callback runs only after the value changes to
        /// something else.
        /// </summary>
        public static readonly DependencyProperty SupplementTextProperty =
           DependencyProperty.Register("SupplementText", typeof(string), typeof(EAN8WithSupplementView), new PropertyMetadata(string.Empty, OnSupplementChanged));

        public static readonly DependencyProperty SupplementBarsProperty =
            DependencyProperty.Register("SupplementBars", typeof(bool[]), typeof(EAN8WithSupplementView));

        static EAN8WithSupplementView()
        {
            // Registers a default style key for this abstract type as well, so concrete subclasses
            // without their own matching style can fall back to it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EAN8WithSupplementView), new FrameworkPropertyMetadata(typeof(EAN8WithSupplementView)));
        }

        private static void OnSupplementChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            EAN8WithSupplementView view = sender as EAN8WithSupplementView;
            view.OnSupplementChanged();
        }

        protected virtual void OnSupplementChanged()
        {
            string supText = SupplementText;
            EANSupplementBaseEncoder encoder = GetSupplementEncoder(supText);
            // A rejected supplement clears SupplementBars, so an earlier pattern is not kept.
            if (encoder.IsValid())
            {
                SupplementBars = encoder.Encode();
            }
            else
            {
                SupplementBars = null;
            }
        }

        /// <summary>
        /// Called on every supplement change; it must return a non-null encoder holding the given
        /// text, because IsValid is called on the result directly.
        /// </summary>
        protected abstract EANSupplementBaseEncoder GetSupplementEncoder(string text);

        public string SupplementText
        {
            get { return (string)GetValue(SupplementTextProperty); }
            set { SetCurrentValue(SupplementTextProperty, value); }
        }

        public bool[] SupplementBars
        {
            get { return (bool[])GetValue(SupplementBarsProperty); }
            set { SetCurrentValue(SupplementBarsProperty, value); }
        }
    }
}
