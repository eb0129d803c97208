/*
 * Extends the UPC-A view with a supplement. Setting SupplementText runs a callback that builds the
 * subclass's encoder for that text. The callback then stores the encoded bars in SupplementBars,
 * or null when the encoder rejects the text.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;
    public abstract class UPCAWithSupplementViewBase : UPCAView
    {
        public static readonly DependencyProperty SupplementBarsProperty;
        /// <summary>
        /// The field initializer runs before the static constructor body. Because the empty default
        /// never raises the callback, SupplementBars stays null until SupplementText actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty SupplementTextProperty = DependencyProperty.Register("SupplementText", typeof(string), typeof(UPCAWithSupplementViewBase), new PropertyMetadata(string.Empty, new PropertyChangedCallback(UPCAWithSupplementViewBase.OnSupplementChanged)));

        static UPCAWithSupplementViewBase()
        {
            // Registered without metadata, so it starts as null.
            SupplementBarsProperty = DependencyProperty.Register("SupplementBars", typeof(bool[]), typeof(UPCAWithSupplementViewBase));
        }

        protected UPCAWithSupplementViewBase()
        {
        }

        /// <summary>
        /// Each concrete view returns a new encoder holding the text; this choice fixes how many
        /// characters the supplement needs.
        /// </summary>
        protected abstract EANSupplementBaseEncoder GetSupplementEncoder(string text);
        /// <summary>
        /// The static change callback that WPF invokes; it hands off to the overridable instance
        /// method on the view that changed.
        /// </summary>
        private static void OnSupplementChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            UPCAWithSupplementViewBase widthSupplementViewBase = sender as UPCAWithSupplementViewBase;
            widthSupplementViewBase.OnSupplementChanged();
        }

        protected virtual void OnSupplementChanged()
        {
            string text = this.SupplementText;
            EANSupplementBaseEncoder supplementEncoder = this.GetSupplementEncoder(text);
            if (supplementEncoder.IsValid())
            {
                this.SupplementBars = supplementEncoder.Encode();
            }
            else
            {
                this.SupplementBars = null;
            }
        }

        public string SupplementText
        {
            get
            {
                return (string) base.GetValue(SupplementTextProperty);
            }
            set
            {
                base.SetCurrentValue(SupplementTextProperty, value);
            }
        }

        public bool[] SupplementBars
        {
            get
            {
                return (bool[]) base.GetValue(SupplementBarsProperty);
            }
            set
            {
                base.SetCurrentValue(SupplementBarsProperty, value);
            }
        }
    }
}
