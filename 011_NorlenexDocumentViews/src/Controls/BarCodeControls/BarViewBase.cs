using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    /// <summary>
    /// Base for barcode controls (Avalonia port of 015's WPF BarViewBase). Text is the input, and
    /// Bars is the module pattern derived from it with true meaning dark. Bars can be set only by
    /// subclasses.
    /// </summary>
    public class BarViewBase : TemplatedControl
    {
        public static readonly StyledProperty<string> TextProperty =
            AvaloniaProperty.Register<BarViewBase, string>(nameof(Text), string.Empty);

        public static readonly StyledProperty<bool[]> BarsProperty =
            AvaloniaProperty.Register<BarViewBase, bool[]>(nameof(Bars));

        public static readonly StyledProperty<TextPosition> TextPositionProperty =
            AvaloniaProperty.Register<BarViewBase, TextPosition>(nameof(TextPosition), TextPosition.Bottom);

        public static readonly StyledProperty<TextAlignment> TextAlignmentProperty =
            AvaloniaProperty.Register<BarViewBase, TextAlignment>(nameof(TextAlignment), TextAlignment.Center);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == TextProperty)
            {
                OnTextChanged();
            }
        }

        /// <summary>
        /// Hook for subclasses; it runs after every Text change, including a change to an empty
        /// string.
        /// </summary>
        protected virtual void OnTextChanged()
        {
        }

        public TextAlignment TextAlignment
        {
            get { return GetValue(TextAlignmentProperty); }
            set { SetCurrentValue(TextAlignmentProperty, value); }
        }

        public TextPosition TextPosition
        {
            get { return GetValue(TextPositionProperty); }
            set { SetCurrentValue(TextPositionProperty, value); }
        }

        public bool[] Bars
        {
            get { return GetValue(BarsProperty); }
            protected set { SetCurrentValue(BarsProperty, value); }
        }

        public string Text
        {
            get { return GetValue(TextProperty); }
            set { SetCurrentValue(TextProperty, value); }
        }
    }
}
