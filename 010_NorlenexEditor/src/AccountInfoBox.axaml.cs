/*
 * Avalonia user control holding account info text and a maximum length as styled properties; a
 * pointer press on the clear button sets the text back to empty, and bound views see the change.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using norlenex.Editor.Controls;

namespace norlenex.Editor
{
    /// <summary>
    /// AccountInfoBox.xaml 的交互逻辑
    /// </summary>
    public partial class AccountInfoBox : CustomUserControl
    {
        /// <summary>
        /// The empty-string default means Text reads "" rather than null before anything sets it.
        /// </summary>
        public static readonly StyledProperty<string> TextProperty =
            AvaloniaProperty.Register<AccountInfoBox, string>(nameof(Text), string.Empty);
        public static readonly StyledProperty<int> MaxAccountInfoLengthProperty =
            AvaloniaProperty.Register<AccountInfoBox, int>(nameof(MaxAccountInfoLength), 0);

        public AccountInfoBox()
        {
            InitializeComponent();
        }

        private void ClearButton_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            // Goes through the Text property, so bindings and styles see the reset.
            this.Text = string.Empty;
        }

        public string Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        public int MaxAccountInfoLength
        {
            get => GetValue(MaxAccountInfoLengthProperty);
            set => SetValue(MaxAccountInfoLengthProperty, value);
        }
        /// <summary>
        /// Passes 0 and above, so 5 passes and -1 fails; the cast expects a boxed int.
        /// </summary>
        private static bool MaxAccountInfoLengthValidateValue(object value) => (int)(value) >= 0;
    }
}
