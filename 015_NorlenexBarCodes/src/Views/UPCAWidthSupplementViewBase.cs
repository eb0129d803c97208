/*
 * Adds a supplement symbol to the UPC-A view. Each change to SupplementText asks the subclass for
 * an encoder. Valid text is encoded into SupplementBars, and invalid text sets SupplementBars to
 * null. The main text and the supplement update separately.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;
    public abstract class UPCAWidthSupplementViewBase : UPCAView
    {
        public static readonly DependencyProperty SupplementBarsProperty;
        /// <summary>
        /// This is registered in a field initializer, which runs before the static constructor
        /// body. Its empty default does not fire the callback, so SupplementBars stays null until
        /// the text first changes.
        /// </summary>
        public static readonly DependencyProperty SupplementTextProperty = DependencyProperty.Register("SupplementText", typeof(string), typeof(UPCAWidthSupplementViewBase), new PropertyMetadata(string.Empty, new PropertyChangedCallback(UPCAWidthSupplementViewBase.OnSupplementChanged)));

        static UPCAWidthSupplementViewBase()
        {
            // No metadata is passed, so the default value is null.
            SupplementBarsProperty = DependencyProperty.Register("SupplementBars", typeof(bool[]), typeof(UPCAWidthSupplementViewBase));
        }

        protected UPCAWidthSupplementViewBase()
        {
        }

        /// <summary>
        /// Subclasses pick the kind of supplement by returning a new encoder that holds the given
        /// text.
        /// </summary>
        protected abstract EANSupplementBaseEncoder GetSupplementEncoder(string text);
        /// <summary>
        /// WPF calls this static callback on each value change; it passes the call on to the
        /// virtual instance method so subclasses can override it.
        /// </summary>
        private static void OnSupplementChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            UPCAWidthSupplementViewBase widthSupplementViewBase = sender as UPCAWidthSupplementViewBase;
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
