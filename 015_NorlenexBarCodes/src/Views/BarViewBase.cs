/*
 * Base WPF control for barcode views. It holds the Text to encode, the resulting Bars pattern and
 * text layout settings as dependency properties. A change to Text calls the virtual OnTextChanged,
 * which subclasses override to encode Text and set Bars through its protected setter.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using System.Windows.Controls;

    public class BarViewBase : Control
    {
        /// <summary>
        /// Defaults to the empty string; the callback runs only when the value changes, so a view
        /// whose Text is never set to other text never encodes.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(BarViewBase), new PropertyMetadata(string.Empty, OnTextChanged));

        /// <summary>
        /// No change callback; subclasses write it from OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty BarsProperty =
            DependencyProperty.Register("Bars", typeof(bool[]), typeof(BarViewBase));

        public static readonly DependencyProperty TextPositionProperty =
            DependencyProperty.Register("TextPosition", typeof(TextPosition), typeof(BarViewBase), new PropertyMetadata(TextPosition.Bottom));

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(BarViewBase), new PropertyMetadata(TextAlignment.Center));

        /// <summary>
        /// Lets a style keyed to this type supply the control's default look.
        /// </summary>
        static BarViewBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BarViewBase), new FrameworkPropertyMetadata(typeof(BarViewBase)));
        }

        private static void OnTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            BarViewBase baseView = sender as BarViewBase;
            baseView.OnTextChanged();
        }

        /// <summary>
        /// Empty hook; overrides do the encoding.
        /// </summary>
        protected virtual void OnTextChanged()
        {
        }

        /// <summary>
        /// These setters use SetCurrentValue, which changes the effective value without replacing a
        /// binding on the property.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetCurrentValue(TextAlignmentProperty, value); }
        }

        public TextPosition TextPosition
        {
            get { return (TextPosition) GetValue(TextPositionProperty); }
            set { SetCurrentValue(TextPositionProperty, value); }
        }

        public bool[] Bars
        {
            get { return (bool[]) GetValue(BarsProperty); }
            protected set { SetCurrentValue(BarsProperty, value); }
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetCurrentValue(TextProperty, value); }
        }
    }
}
