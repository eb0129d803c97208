using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// Base of the input boxes and of the pages a CustomMessageBox shows: a tip text over the input
    /// area, and the title and button hooks the message box asks before it closes.
    /// </summary>
    public class CustomUserControl : UserControl
    {
        public static readonly StyledProperty<string> TipTextProperty =
            AvaloniaProperty.Register<CustomUserControl, string>(nameof(TipText));

        public static readonly StyledProperty<bool> TipTextVisibilityProperty =
            AvaloniaProperty.Register<CustomUserControl, bool>(nameof(TipTextVisibility), true);

        public static readonly StyledProperty<Thickness> TextAreaMarginProperty =
            AvaloniaProperty.Register<CustomUserControl, Thickness>(nameof(TextAreaMargin));

        public string TipText
        {
            get => GetValue(TipTextProperty);
            set => SetValue(TipTextProperty, value);
        }

        public bool TipTextVisibility
        {
            get => GetValue(TipTextVisibilityProperty);
            set => SetValue(TipTextVisibilityProperty, value);
        }

        public Thickness TextAreaMargin
        {
            get => GetValue(TextAreaMarginProperty);
            set => SetValue(TextAreaMarginProperty, value);
        }

        /// <summary>The window that shows this page (null while it is not shown).</summary>
        public Window OwnerWindow => TopLevel.GetTopLevel(this) as Window;

        /// <summary>Title of the message box that shows this page.</summary>
        public virtual string GetTitle()
        {
            return null;
        }

        /// <summary>Returning false keeps the message box open.</summary>
        public virtual bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
        {
            return true;
        }

        public virtual bool PreviewCancelButtonClick(object sender, RoutedEventArgs e)
        {
            return true;
        }

        public virtual bool PreviewYesButtonClick(object sender, RoutedEventArgs e)
        {
            return true;
        }

        public virtual bool PreviewNoButtonClick(object sender, RoutedEventArgs e)
        {
            return true;
        }
    }
}
