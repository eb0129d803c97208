/*
 * Adds a supplement symbol to the UPC-E view. Changing SupplementText builds an encoder through
 * the subclass. SupplementBars then gets the encoded array, or null when the encoder finds the
 * text invalid. The main UPC-E text is handled on its own.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;
    public abstract class UPCEWithSupplementViewBase : UPCEView
    {
        public static readonly DependencyProperty SupplementBarsProperty;
        /// <summary>
        /// This initializer runs ahead of the static constructor body. The empty default raises no
        /// callback, so SupplementBars remains null until SupplementText is first changed.
        /// </summary>
        public static readonly DependencyProperty SupplementTextProperty = DependencyProperty.Register("SupplementText", typeof(string), typeof(UPCEWithSupplementViewBase), new PropertyMetadata(string.Empty, new PropertyChangedCallback(UPCEWithSupplementViewBase.OnSupplementChanged)));

        static UPCEWithSupplementViewBase()
        {
            // No metadata is given, so the default value is null.
            SupplementBarsProperty = DependencyProperty.Register("SupplementBars", typeof(bool[]), typeof(UPCEWithSupplementViewBase));
        }

        protected UPCEWithSupplementViewBase()
        {
        }

        /// <summary>
        /// The subclass decides which supplement encoder to use and returns a new one carrying the
        /// given text.
        /// </summary>
        protected abstract EANSupplementBaseEncoder GetSupplementEncoder(string text);
        /// <summary>
        /// WPF's change callback for SupplementText; it forwards to the virtual instance method so
        /// that subclasses can change the behavior.
        /// </summary>
        private static void OnSupplementChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            UPCEWithSupplementViewBase widthSupplementViewBase = sender as UPCEWithSupplementViewBase;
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
