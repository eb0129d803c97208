/*
 * Adds a supplementary bar pattern to the UPC-A view. SupplementText is encoded through the
 * encoder returned by each subclass's GetSupplement into SupplementBars, which becomes null when
 * the encoder rejects the text. FirstRow2Height and SecondRow2Height, Star and Auto by default,
 * let a template size the rows that hold the supplement. The UPC-A code and the supplement are
 * encoded separately, so a change to one never clears the other.
 */
using Avalonia;
using Avalonia.Controls;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public abstract class UPCAWithSupplementViewBase : UPCAView
    {
        public static readonly StyledProperty<string> SupplementTextProperty =
            AvaloniaProperty.Register<UPCAWithSupplementViewBase, string>(nameof(SupplementText), string.Empty);
        public static readonly StyledProperty<bool[]?> SupplementBarsProperty =
            AvaloniaProperty.Register<UPCAWithSupplementViewBase, bool[]?>(nameof(SupplementBars));
        public static readonly StyledProperty<GridLength> FirstRow2HeightProperty =
            AvaloniaProperty.Register<UPCAWithSupplementViewBase, GridLength>(nameof(FirstRow2Height), GridLength.Star);
        public static readonly StyledProperty<GridLength> SecondRow2HeightProperty =
            AvaloniaProperty.Register<UPCAWithSupplementViewBase, GridLength>(nameof(SecondRow2Height), GridLength.Auto);

        /// <summary>
        /// Needed because bindings and styles set SupplementTextProperty directly and never run the
        /// CLR setter.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == SupplementTextProperty)
            {
                OnSupplementChanged();
            }
        }

        public GridLength FirstRow2Height
        {
            get { return GetValue(FirstRow2HeightProperty); }
            set { SetValue(FirstRow2HeightProperty, value); }
        }

        public GridLength SecondRow2Height
        {
            get { return GetValue(SecondRow2HeightProperty); }
            set { SetValue(SecondRow2HeightProperty, value); }
        }

        /// <summary>
        /// Reads the stored SupplementText, so the property setter and OnPropertyChanged both
        /// encode the same current value.
        /// </summary>
        protected virtual void OnSupplementChanged()
        {
            string text = SupplementText;
            var ean = GetSupplement(text);
            if (ean.IsValid())
            {
                SupplementBars = ean.Encode();
            }
            else
            {
                SupplementBars = null;
            }
        }

        /// <summary>
        /// Returns a new encoder of the subclass's chosen length, built from the given text on
        /// every call.
        /// </summary>
        protected abstract EANSupplementBase GetSupplement(string text);

        public string SupplementText
        {
            get { return this.GetValue(SupplementTextProperty); }
            // When the value changes, OnPropertyChanged re-encodes during SetCurrentValue, and the
            // call below encodes again; an unchanged value is encoded only once.
            set
            {
                SetCurrentValue(SupplementTextProperty, value);
                OnSupplementChanged();
            }
        }
        public bool[]? SupplementBars
        {
            get { return this.GetValue(SupplementBarsProperty); }
            set { SetCurrentValue(SupplementBarsProperty, value); }
        }
    }
}
