/*
 * Extends the standard button with styled properties that hold one brush per visual state
 * (checked, unchecked, mouse-over, pressed, disabled) for each of foreground, background and
 * border, plus per-state padding, a content margin and a corner radius. Every property is a plain
 * wrapper over GetValue and SetValue on its registered field, so values can come from XAML, styles
 * or bindings like any Avalonia property. The class contains no code that picks a brush for the
 * current state, so the values only show on screen where a style or control template binds to
 * them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Norlenex.Document.Views.Controls;

public class EasyColorButton : Button
{
    /// <summary>
    /// The default brush is built once, when the class is initialised, and every button that never
    /// sets this property shares that same brush instance through the property system. Here the
    /// default is a dark gray, RGB 48,48,48.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedForegroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(CheckedForeground), 
            new SolidColorBrush(Color.FromRgb(48, 48, 48)));
    
    /// <summary>
    /// Unchecked text defaults to a light gray (239,239,239), far lighter than the checked default.
    /// </summary>
    public static readonly StyledProperty<Brush> UnCheckedForegroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(UnCheckedForeground), 
            new SolidColorBrush(Color.FromRgb(239, 239, 239)));
    
    /// <summary>
    /// Mouse-over and pressed text both default to pure black, but they are separate properties, so
    /// a template can still tell them apart once either is set.
    /// </summary>
    public static readonly StyledProperty<Brush> MouseOverForegroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(MouseOverForeground), 
            new SolidColorBrush(Color.FromRgb(0, 0, 0)));
    
    public static readonly StyledProperty<Brush> PressedForegroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(PressedForeground), 
            new SolidColorBrush(Color.FromRgb(0, 0, 0)));
    
    /// <summary>
    /// Disabled text defaults to a middle gray (131,131,131).
    /// </summary>
    public static readonly StyledProperty<Brush> DisableForegroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(DisableForeground), 
            new SolidColorBrush(Color.FromRgb(131, 131, 131)));
    
    /// <summary>
    /// Background defaults are pale blues for checked, mouse-over and pressed (for example
    /// 188,221,238 when checked), against a neutral gray for unchecked.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedBackgroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(CheckedBackground), 
            new SolidColorBrush(Color.FromRgb(188, 221, 238)));
    
    public static readonly StyledProperty<Brush> UnCheckedBackgroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(UnCheckedBackground), 
            new SolidColorBrush(Color.FromRgb(221, 221, 221)));
    
    public static readonly StyledProperty<Brush> MouseOverBackgroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(MouseOverBackground), 
            new SolidColorBrush(Color.FromRgb(190, 230, 253)));
    
    public static readonly StyledProperty<Brush> PressedBackgroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(PressedBackground), 
            new SolidColorBrush(Color.FromRgb(196, 229, 246)));
    
    /// <summary>
    /// Disabled background defaults to 244,244,244, lighter than the unchecked 221,221,221.
    /// </summary>
    public static readonly StyledProperty<Brush> DisableBackgroundProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(DisableBackground), 
            new SolidColorBrush(Color.FromRgb(244, 244, 244)));
    
    /// <summary>
    /// Border defaults follow the same state split: darker blues for checked, mouse-over and
    /// pressed, and a mid gray (112,112,112) when unchecked.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(CheckedBorderBrush), 
            new SolidColorBrush(Color.FromRgb(36, 90, 131)));
    
    public static readonly StyledProperty<Brush> UnCheckedBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(UnCheckedBorderBrush), 
            new SolidColorBrush(Color.FromRgb(112, 112, 112)));
    
    public static readonly StyledProperty<Brush> MouseOverBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(MouseOverBorderBrush), 
            new SolidColorBrush(Color.FromRgb(60, 127, 177)));
    
    public static readonly StyledProperty<Brush> PressedBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(PressedBorderBrush), 
            new SolidColorBrush(Color.FromRgb(44, 98, 139)));
    
    public static readonly StyledProperty<Brush> DisableBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorButton, Brush>(
            nameof(DisableBorderBrush), 
            new SolidColorBrush(Color.FromRgb(173, 178, 181)));

    /// <summary>
    /// No default is given, so ContentMargin reads as default(Thickness), zero on all four sides,
    /// until something sets it.
    /// </summary>
    public static readonly StyledProperty<Thickness> ContentMarginProperty =
        AvaloniaProperty.Register<EasyColorButton, Thickness>(
            nameof(ContentMargin));
    
    /// <summary>
    /// The state paddings default to zero on every side, so swapping to one of them changes nothing
    /// in layout until a value is supplied.
    /// </summary>
    public static readonly StyledProperty<Thickness> CheckedPaddingProperty =
        AvaloniaProperty.Register<EasyColorButton, Thickness>(
            nameof(CheckedPadding), new Thickness(0, 0, 0, 0));
    
    public static readonly StyledProperty<Thickness> MouseOverPaddingProperty =
        AvaloniaProperty.Register<EasyColorButton, Thickness>(
            nameof(MouseOverPadding), new Thickness(0, 0, 0, 0));
    
    public static readonly StyledProperty<Thickness> PressedPaddingProperty =
        AvaloniaProperty.Register<EasyColorButton, Thickness>(
            nameof(PressedPadding), new Thickness(0, 0, 0, 0));

    /// <summary>
    /// Registered against EasyColorButton itself, with a zero radius on all four corners as the
    /// default.
    /// </summary>
    public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
        AvaloniaProperty.Register<EasyColorButton, CornerRadius>(
            nameof(CornerRadius), new CornerRadius(0, 0, 0, 0));
    
    /// <summary>
    /// Each CLR property below only forwards to GetValue or SetValue on its field. Setting it in
    /// code and setting the styled property from XAML or a style therefore reach the same stored
    /// value, with the usual Avalonia priority between local values and styles.
    /// </summary>
    public Brush CheckedForeground
    {
        get => GetValue(CheckedForegroundProperty);
        set => SetValue(CheckedForegroundProperty, value);
    }

    public Brush UnCheckedForeground
    {
        get => GetValue(UnCheckedForegroundProperty);
        set => SetValue(UnCheckedForegroundProperty, value);
    }

    public Brush MouseOverForeground
    {
        get => GetValue(MouseOverForegroundProperty);
        set => SetValue(MouseOverForegroundProperty, value);
    }

    public Brush PressedForeground
    {
        get => GetValue(PressedForegroundProperty);
        set => SetValue(PressedForegroundProperty, value);
    }

    public Brush DisableForeground
    {
        get => GetValue(DisableForegroundProperty);
        set => SetValue(DisableForegroundProperty, value);
    }
    
    public Brush CheckedBackground
    {
        get => GetValue(CheckedBackgroundProperty);
        set => SetValue(CheckedBackgroundProperty, value);
    }

    public Brush UnCheckedBackground
    {
        get => GetValue(UnCheckedBackgroundProperty);
        set => SetValue(UnCheckedBackgroundProperty, value);
    }

    public Brush MouseOverBackground
    {
        get => GetValue(MouseOverBackgroundProperty);
        set => SetValue(MouseOverBackgroundProperty, value);
    }

    public Brush PressedBackground
    {
        get => GetValue(PressedBackgroundProperty);
        set => SetValue(PressedBackgroundProperty, value);
    }

    public Brush DisableBackground
    {
        get => GetValue(DisableBackgroundProperty);
        set => SetValue(DisableBackgroundProperty, value);
    }
    
    public Brush CheckedBorderBrush
    {
        get => GetValue(CheckedBorderBrushProperty);
        set => SetValue(CheckedBorderBrushProperty, value);
    }

    public Brush UnCheckedBorderBrush
    {
        get => GetValue(UnCheckedBorderBrushProperty);
        set => SetValue(UnCheckedBorderBrushProperty, value);
    }

    public Brush MouseOverBorderBrush
    {
        get => GetValue(MouseOverBorderBrushProperty);
        set => SetValue(MouseOverBorderBrushProperty, value);
    }

    public Brush PressedBorderBrush
    {
        get => GetValue(PressedBorderBrushProperty);
        set => SetValue(PressedBorderBrushProperty, value);
    }

    public Brush DisableBorderBrush
    {
        get => GetValue(DisableBorderBrushProperty);
        set => SetValue(DisableBorderBrushProperty, value);
    }
    
    /// <summary>
    /// ContentMargin is independent of the state paddings, and nothing in this class combines them.
    /// </summary>
    public Thickness ContentMargin
    {
        get => GetValue(ContentMarginProperty);
        set => SetValue(ContentMarginProperty, value);
    }
    
    public Thickness CheckedPadding
    {
        get => GetValue(CheckedPaddingProperty);
        set => SetValue(CheckedPaddingProperty, value);
    }
    
    public Thickness MouseOverPadding
    {
        get => GetValue(MouseOverPaddingProperty);
        set => SetValue(MouseOverPaddingProperty, value);
    }
    
    public Thickness PressedPadding
    {
        get => GetValue(PressedPaddingProperty);
        set => SetValue(PressedPaddingProperty, value);
    }
    
    public CornerRadius CornerRadius
    {
        get => GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
}
