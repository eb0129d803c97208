using System;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace norlenex.Editor.Controls;

/// <summary>
/// A ToggleButton with extra foreground brushes for hover, pressed and disabled states that styles
/// can set or bind. IsNight exposes its checked state. Overriding StyleKeyOverride makes styles
/// match ThemeToggle rather than ToggleButton.
/// </summary>
public class ThemeToggle : ToggleButton
{
    protected override Type StyleKeyOverride => typeof(ThemeToggle);

    public static readonly StyledProperty<IBrush> MouseOverForegroundProperty =
        AvaloniaProperty.Register<ThemeToggle, IBrush>(nameof(MouseOverForeground));
    public IBrush MouseOverForeground
    {
        get => GetValue(MouseOverForegroundProperty);
        set => SetValue(MouseOverForegroundProperty, value);
    }

    public static readonly StyledProperty<IBrush> PressedForegroundProperty =
        AvaloniaProperty.Register<ThemeToggle, IBrush>(nameof(PressedForeground));
    public IBrush PressedForeground
    {
        get => GetValue(PressedForegroundProperty);
        set => SetValue(PressedForegroundProperty, value);
    }
    public static readonly StyledProperty<IBrush> DisableForegroundProperty =
        AvaloniaProperty.Register<ThemeToggle, IBrush>(nameof(DisableForeground));
    public IBrush DisableForeground
    {
        get => GetValue(DisableForegroundProperty);
        set => SetValue(DisableForegroundProperty, value);
    }

    public bool IsNight
    {
        // An unset (null) IsChecked counts as not night, as false does.
        get => IsChecked == true;
        set => IsChecked = value;
    }
}
