/*
 * A user control that loads its XAML layout when constructed and exposes a bindable
 * IsShowHeaderText flag that defaults to true.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor;

public partial class TerminalTextPropertyView : UserControl
{
    public TerminalTextPropertyView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Styles and bindings can set this value, so the wrapper below only forwards to GetValue and
    /// SetValue.
    /// </summary>
    public static readonly StyledProperty<bool> IsShowHeaderTextProperty =
        AvaloniaProperty.Register<TerminalTextPropertyView, bool>(nameof(IsShowHeaderText), defaultValue: true);

    public bool IsShowHeaderText
    {
        get => GetValue(IsShowHeaderTextProperty);
        set => SetValue(IsShowHeaderTextProperty, value);
    }
}
