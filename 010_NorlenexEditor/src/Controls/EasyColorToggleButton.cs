/*
 * Extends the Avalonia toggle button with styled properties that hold separate brushes for the
 * icon, the foreground, the background and the border in each visual state (checked, unchecked,
 * indeterminate, pointer over, pressed, disabled). It also adds per-state content padding, an icon
 * visibility flag and a corner radius. Each property is registered once as a static StyledProperty
 * with a default value and exposed through a CLR wrapper that only calls GetValue and SetValue.
 * The class reads none of these values and holds no state logic, so they affect what is drawn only
 * where a style or control template binds to them and picks one by state.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace norlenex.Editor.Controls;
/// <summary>
/// Every brush default is built with Color.FromArgb and a first argument of 0xFF, so each default
/// is fully opaque. Equal red, green and blue channels, such as 0xEF, 0xEF, 0xEF, give a gray. Each
/// default SolidColorBrush is created once in a static initializer and passed to the registration,
/// so every button that never sets a property reads that same brush object. To recolor one button,
/// assign a new brush rather than editing the color of the returned one.
/// </summary>
public class EasyColorToggleButton : ToggleButton
{
    /// <summary>
    /// Icon前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> IconForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(IconForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xEF, 0xEF, 0xEF)));

    /// <summary>
    /// Icon背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> IconBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(IconBackground),
            new SolidColorBrush(Color.FromArgb(0xFF, 0xDD, 0xDD, 0xDD)));

    /// <summary>
    /// ToggleButton选中状态的Icon前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> CheckedIconForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(CheckedIconForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x30, 0x30, 0x30)));

    /// <summary>
    /// ToggleButton三态下的中间态的Icon前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> NullCheckedIconForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(NullCheckedIconForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xEF, 0xEF, 0xEF)));

    /// <summary>
    /// ToggleButton反选时候的Icon前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> UnCheckedIconForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(UnCheckedIconForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xEF, 0xEF, 0xEF)));

    /// <summary>
    /// 鼠标停留时候的Icon前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> MouseOverIconForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(MouseOverIconForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00)));

    /// <summary>
    /// 鼠标按下时候的Icon前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> PressedIconForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(PressedIconForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00)));

    /// <summary>
    /// 禁用时候Icon前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> DisableIconForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(DisableIconForeground),
            new SolidColorBrush(Color.FromArgb(0xFF, 0x83, 0x83, 0x83)));

    /// <summary>
    /// ToggleButton选中状态的Icon背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> CheckedIconBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(CheckedIconBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xBC, 0xDD, 0xEE)));

    /// <summary>
    /// ToggleButton三态下的中间态的Icon背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> NullCheckedIconBackgroundProperty =
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(NullCheckedIconBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xDD, 0xDD, 0xDD)));

    /// <summary>
    /// ToggleButton反选时候的Icon背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> UnCheckedIconBackgroundProperty =
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(UnCheckedIconBackground),
            new SolidColorBrush(Color.FromArgb(0xFF, 0xDD, 0xDD, 0xDD)));

    /// <summary>
    /// 鼠标停留时候的Icon背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> MouseOverIconBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(MouseOverIconBackground),
            new SolidColorBrush(Color.FromArgb(0xFF, 0xBE, 0xE6, 0xFD)));

    /// <summary>
    /// 鼠标按下时候的Icon背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> PressedIconBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(PressedIconBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xC4, 0xE5, 0xF6)));

    /// <summary>
    /// 禁用时候Icon背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> DisableIconBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(DisableIconBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xF4, 0xF4, 0xF4)));

    /// <summary>
    /// ToggleButton选中状态的前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> CheckedForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(CheckedForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x30, 0x30, 0x30)));

    /// <summary>
    /// ToggleButton反选时候的前景色, 还有就是在三态下的中间态的前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> UnCheckedForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(UnCheckedForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xEF, 0xEF, 0xEF)));

    /// <summary>
    /// 鼠标停留时候的前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> MouseOverForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(MouseOverForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00)));

    /// <summary>
    /// 鼠标按下时候的前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> PressedForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(PressedForeground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00)));

    /// <summary>
    /// 禁用时候的前景色
    /// </summary>
	public static readonly StyledProperty<Brush?> DisableForegroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(DisableForeground),
            new SolidColorBrush(Color.FromArgb(0xFF, 0x83, 0x83, 0x83)));

    /// <summary>
    /// ToggleButton选中状态的背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> CheckedBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(CheckedBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xBC, 0xDD, 0xEE)));

    /// <summary>
    /// ToggleButton反选时候的背景色, 还有就是在三态下的中间态的背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> UnCheckedBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(UnCheckedBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xDD, 0xDD, 0xDD)));

    /// <summary>
    /// 鼠标停留时候的背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> MouseOverBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(MouseOverBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xBE, 0xE6, 0xFD)));

    /// <summary>
    /// 鼠标按下时候的背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> PressedBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(PressedBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xC4, 0xE5, 0xF6)));

    /// <summary>
    /// 禁用时候的背景色
    /// </summary>
	public static readonly StyledProperty<Brush?> DisableBackgroundProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(DisableBackground), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xF4, 0xF4, 0xF4)));

    /// <summary>
    /// ToggleButton选中时候的边框色
    /// </summary>
	public static readonly StyledProperty<Brush?> CheckedBorderBrushProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(CheckedBorderBrush), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x24, 0x5A, 0x83)));

    /// <summary>
    /// ToggleButton反选时候的边框色
    /// </summary>
	public static readonly StyledProperty<Brush?> UnCheckedBorderBrushProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(UnCheckedBorderBrush), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x70, 0x70, 0x70)));

    /// <summary>
    /// 鼠标停留时候的边框色
    /// </summary>
	public static readonly StyledProperty<Brush?> MouseOverBorderBrushProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(MouseOverBorderBrush), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x3C, 0x7F, 0xB1))
        );

    /// <summary>
    /// 鼠标按下时候的边框色
    /// </summary>
	public static readonly StyledProperty<Brush?> PressedBorderBrushProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(PressedBorderBrush), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0x2C, 0x62, 0x8B))
        );

    /// <summary>
    /// 按钮禁用时候的边框色
    /// </summary>
	public static readonly StyledProperty<Brush?> DisableBorderBrushProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, Brush?>(nameof(DisableBorderBrush), 
            new SolidColorBrush(Color.FromArgb(0xFF, 0xAD, 0xB2, 0xB5))
        );

    /// <summary>
    /// Icon是否可见
    /// </summary>
    public static readonly StyledProperty<bool> IconVisibilityProperty = 
		AvaloniaProperty.Register<EasyColorToggleButton, bool>(nameof(IconVisibility), true);

    /// <summary>
    /// 内容元素的边距
    /// </summary>
	public static readonly StyledProperty<Thickness> ContentMarginProperty =
		AvaloniaProperty.Register<EasyColorToggleButton, Thickness>(nameof(ContentMargin));

	/// <summary>
	/// 内容元素在按钮选中时候的边距
	/// </summary>
	public static readonly StyledProperty<Thickness> CheckedPaddingProperty =
        AvaloniaProperty.Register<EasyColorToggleButton, Thickness>(nameof(CheckedPadding), new Thickness(0));

    /// <summary>
    /// 内容元素在鼠标经过时候的边距
    /// </summary>
	public static readonly StyledProperty<Thickness> MouseOverPaddingProperty =
        AvaloniaProperty.Register<EasyColorToggleButton, Thickness>(nameof(MouseOverPadding), new Thickness(0));

    /// <summary>
    /// 内容元素在鼠标按下时候的边距
    /// </summary>
	public static readonly StyledProperty<Thickness> PressedPaddingProperty =
        AvaloniaProperty.Register<EasyColorToggleButton, Thickness>(nameof(PressedPadding), new Thickness(0));

    /// <summary>
    /// 角半径
    /// </summary>
	public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
        AvaloniaProperty.Register<EasyColorToggleButton, CornerRadius>(nameof(CornerRadius));


	/// <summary>
	/// Icon前景色
	/// </summary>
	public Brush? IconForeground
	{
		// GetValue resolves by Avalonia's value priority. A local value written through this
		// setter outranks one from a style setter, and the registered default appears only when
		// nothing else supplies a value.
		get => GetValue(IconForegroundProperty);
		// The Brush? type lets null through, and SetValue stores null as a local value instead of
		// restoring the default. Calling ClearValue(IconForegroundProperty) is what returns the
		// button to the shared default brush.
		set => SetValue(IconForegroundProperty, value);
	}

	/// <summary>
	/// Icon背景色
	/// </summary>
	public Brush? IconBackground
	{
		// The default of 0xDD on all three channels matches the NullChecked and UnChecked icon
		// background defaults, so those states keep the base icon background until one of the
		// three is overridden.
		get => GetValue(IconBackgroundProperty);
		set => SetValue(IconBackgroundProperty, value);
	}

	/// <summary>
	/// ToggleButton选中状态的Icon前景色
	/// </summary>
	public Brush? CheckedIconForeground
	{
		// The default of 0x30 per channel is the same as CheckedForeground. With defaults, the
		// checked icon and content are both much darker than the 0xEF unchecked icon foreground.
		get => GetValue(CheckedIconForegroundProperty);
		set => SetValue(CheckedIconForegroundProperty, value);
	}

	/// <summary>
	/// ToggleButton三态下的中间态的Icon前景色
	/// </summary>
	public Brush? NullCheckedIconForeground
	{
		// This value belongs to the null IsChecked state, which ToggleButton reaches only when
		// IsThreeState is true. Its default equals UnCheckedIconForeground and IconForeground, so
		// the middle state looks like unchecked until one of them is changed.
		get => GetValue(NullCheckedIconForegroundProperty);
		set => SetValue(NullCheckedIconForegroundProperty, value);
	}

	/// <summary>
	/// ToggleButton反选时候的Icon前景色
	/// </summary>
	public Brush? UnCheckedIconForeground
	{
		// Setting only this brush leaves IconForeground and NullCheckedIconForeground at their own
		// values, because the three are separate registrations.
		get => GetValue(UnCheckedIconForegroundProperty);
		set => SetValue(UnCheckedIconForegroundProperty, value);
	}

	/// <summary>
	/// 鼠标停留时候的Icon前景色
	/// </summary>
	public Brush? MouseOverIconForeground
	{
		// MouseOver and Pressed icon foregrounds both default to 0x00 on every channel. Hovering
		// and pressing therefore show the same icon color, and by default only their backgrounds
		// (0xBE, 0xE6, 0xFD versus 0xC4, 0xE5, 0xF6) tell them apart.
		get => GetValue(MouseOverIconForegroundProperty);
		set => SetValue(MouseOverIconForegroundProperty, value);
	}

    /// <summary>
    /// 鼠标按下时候的Icon前景色
    /// </summary>
	public Brush? PressedIconForeground
    {
        // To make the pressed icon stand out from the hovered one, this brush must be set to
        // something other than the MouseOverIconForeground value, since both defaults are
        // identical.
        get => GetValue(PressedIconForegroundProperty);
        set => SetValue(PressedIconForegroundProperty, value);
    }

    /// <summary>
    /// 禁用时候Icon前景色
    /// </summary>
	public Brush? DisableIconForeground
	{
		// The disabled icon defaults of 0x83 per channel for the foreground and 0xF4 for the
		// background repeat the defaults of DisableForeground and DisableBackground. With
		// defaults, a disabled icon blends with the disabled content.
		get => GetValue(DisableIconForegroundProperty);
		set => SetValue(DisableIconForegroundProperty, value);
	}

    /// <summary>
    /// ToggleButton选中状态的Icon背景色
    /// </summary>
	public Brush? CheckedIconBackground
	{
		// The default of 0xBC, 0xDD, 0xEE is the same as CheckedBackground, so the checked icon
		// area and the checked content area share one color until one is overridden.
		get => GetValue(CheckedIconBackgroundProperty);
		set => SetValue(CheckedIconBackgroundProperty, value);
	}

	/// <summary>
	/// ToggleButton三态下的中间态的Icon背景色
	/// </summary>
	public Brush? NullCheckedIconBackground
	{
		// The icon group is the only one that has a separate indeterminate member for both
		// foreground and background. The foreground, background and border groups have no
		// NullChecked property.
		get => GetValue(NullCheckedIconBackgroundProperty);
		set => SetValue(NullCheckedIconBackgroundProperty, value);
	}

    /// <summary>
    /// ToggleButton反选时候的Icon背景色
    /// </summary>
    public Brush? UnCheckedIconBackground
    {
        // The default equals IconBackground and NullCheckedIconBackground (0xDD per channel).
        get => GetValue(UnCheckedIconBackgroundProperty);
        set => SetValue(UnCheckedIconBackgroundProperty, value);
    }

	/// <summary>
	/// 鼠标停留时候的Icon背景色
	/// </summary>
	public Brush? MouseOverIconBackground
	{
		// The default of 0xBE, 0xE6, 0xFD matches MouseOverBackground.
		get => GetValue(MouseOverIconBackgroundProperty);
		set => SetValue(MouseOverIconBackgroundProperty, value);
	}

	/// <summary>
	/// 鼠标按下时候的Icon背景色
	/// </summary>
	public Brush? PressedIconBackground
	{
		// The default of 0xC4, 0xE5, 0xF6 matches PressedBackground.
		get => GetValue(PressedIconBackgroundProperty);
		set => SetValue(PressedIconBackgroundProperty, value);
	}

	/// <summary>
	/// 禁用时候Icon背景色
	/// </summary>
	public Brush? DisableIconBackground
	{
		// The read and write go through DisableIconBackgroundProperty, so a style setter that
		// targets this property works the same as assigning here.
		get => GetValue(DisableIconBackgroundProperty);
		set => SetValue(DisableIconBackgroundProperty, value);
	}

	/// <summary>
	/// ToggleButton选中状态的前景色
	/// </summary>
	public Brush? CheckedForeground
    {
        // CheckedForeground and CheckedIconForeground share the 0x30 default but are stored apart.
        // Changing one leaves the other untouched.
        get => GetValue(CheckedForegroundProperty);
        set => SetValue(CheckedForegroundProperty, value);
    }

	/// <summary>
	/// ToggleButton反选时候的前景色, 还有就是在三态下的中间态的前景色
	/// </summary>
	public Brush? UnCheckedForeground
	{
		// The default of 0xEF per channel is the same as the unchecked icon foreground.
		get => GetValue(UnCheckedForegroundProperty);
		set => SetValue(UnCheckedForegroundProperty, value);
	}

	/// <summary>
	/// 鼠标停留时候的前景色
	/// </summary>
	public Brush? MouseOverForeground
	{
		// With defaults, MouseOverForeground and PressedForeground are both 0x00 on every channel,
		// the same values as their icon counterparts.
		get => GetValue(MouseOverForegroundProperty);
		set => SetValue(MouseOverForegroundProperty, value);
	}

	/// <summary>
	/// 鼠标按下时候的前景色
	/// </summary>
	public Brush? PressedForeground
	{
		// A local value set here outranks any style setter for PressedForegroundProperty on this
		// button.
		get => GetValue(PressedForegroundProperty);
		set => SetValue(PressedForegroundProperty, value);
	}

	/// <summary>
	/// 禁用时候的前景色
	/// </summary>
	public Brush? DisableForeground
	{
		// The default of 0x83 per channel is shared with DisableIconForeground.
		get => GetValue(DisableForegroundProperty);
		set => SetValue(DisableForegroundProperty, value);
	}

	/// <summary>
	/// ToggleButton选中状态的背景色
	/// </summary>
	public Brush? CheckedBackground
	{
		// The default is 0xBC, 0xDD, 0xEE. Because the property type is Brush, any assigned value
		// must be an object deriving from Brush.
		get => GetValue(CheckedBackgroundProperty);
		set => SetValue(CheckedBackgroundProperty, value);
	}

	/// <summary>
	/// ToggleButton反选时候的背景色, 还有就是在三态下的中间态的背景色
	/// </summary>
	public Brush? UnCheckedBackground
	{
		// The default of 0xDD per channel is also the IconBackground default, so unchecked content
		// and icon backgrounds start out equal.
		get => GetValue(UnCheckedBackgroundProperty);
		set => SetValue(UnCheckedBackgroundProperty, value);
	}

	/// <summary>
	/// 鼠标停留时候的背景色
	/// </summary>
	public Brush? MouseOverBackground
	{
		// The pointer-over background (0xBE, 0xE6, 0xFD) and the pressed background (0xC4, 0xE5,
		// 0xF6) differ by only a few units per channel.
		get => GetValue(MouseOverBackgroundProperty);
		set => SetValue(MouseOverBackgroundProperty, value);
	}

	/// <summary>
	/// 鼠标按下时候的背景色
	/// </summary>
	public Brush? PressedBackground
	{
		// This is a separate registration from PressedIconBackground even though both defaults are
		// equal.
		get => GetValue(PressedBackgroundProperty);
		set => SetValue(PressedBackgroundProperty, value);
	}

	/// <summary>
	/// 禁用时候的背景色
	/// </summary>
	public Brush? DisableBackground
	{
		// The default is 0xF4 per channel, the same as DisableIconBackground.
		get => GetValue(DisableBackgroundProperty);
		set => SetValue(DisableBackgroundProperty, value);
	}

	/// <summary>
	/// ToggleButton选中时候的边框色
	/// </summary>
	public Brush? CheckedBorderBrush
	{
		// The border group has Checked, UnChecked, MouseOver, Pressed and Disable members but no
		// indeterminate one. The checked default is 0x24, 0x5A, 0x83.
		get => GetValue(CheckedBorderBrushProperty);
		set => SetValue(CheckedBorderBrushProperty, value);
	}

	/// <summary>
	/// ToggleButton反选时候的边框色
	/// </summary>
	public Brush? UnCheckedBorderBrush
	{
		// The unchecked border default is 0x70 per channel, a gray darker than the 0xDD unchecked
		// background.
		get => GetValue(UnCheckedBorderBrushProperty);
		set => SetValue(UnCheckedBorderBrushProperty, value);
	}

	/// <summary>
	/// 鼠标停留时候的边框色
	/// </summary>
	public Brush? MouseOverBorderBrush
	{
		// The pointer-over border default is 0x3C, 0x7F, 0xB1, and the pressed default is 0x2C,
		// 0x62, 0x8B.
		get => GetValue(MouseOverBorderBrushProperty);
		set => SetValue(MouseOverBorderBrushProperty, value);
	}

	/// <summary>
	/// 鼠标按下时候的边框色
	/// </summary>
	public Brush? PressedBorderBrush
	{
		// A null local value here is stored as is, so any template border bound to it would get no
		// brush rather than the default.
		get => GetValue(PressedBorderBrushProperty);
		set => SetValue(PressedBorderBrushProperty, value);
	}

	/// <summary>
	/// 按钮禁用时候的边框色
	/// </summary>
	public Brush? DisableBorderBrush
	{
		// The disabled border default is 0xAD, 0xB2, 0xB5.
		get => GetValue(DisableBorderBrushProperty);
		set => SetValue(DisableBorderBrushProperty, value);
	}

	/// <summary>
	/// Icon是否可见
	/// </summary>
	public bool IconVisibility
	{
		// This is a plain bool rather than a visibility enum, and it defaults to true, so the icon
		// is meant to show unless the property is set to false. It can bind directly to a bool
		// such as IsVisible.
		get => GetValue(IconVisibilityProperty);
		set => SetValue(IconVisibilityProperty, value);
	}

	/// <summary>
	/// 内容元素的边距
	/// </summary>
	public Thickness ContentMargin
	{
		// This property is registered without a default, so it starts as default(Thickness), which
		// is 0 on all four sides.
		get => GetValue(ContentMarginProperty);
		set => SetValue(ContentMarginProperty, value);
	}

	/// <summary>
	/// 内容元素在按钮选中时候的边距
	/// </summary>
	public Thickness CheckedPadding
	{
		// Checked, MouseOver and Pressed padding each default to new Thickness(0). No padding
		// property exists here for the unchecked, indeterminate or disabled states.
		get => GetValue(CheckedPaddingProperty);
		set => SetValue(CheckedPaddingProperty, value);
	}

	/// <summary>
	/// 内容元素在鼠标经过时候的边距
	/// </summary>
	public Thickness MouseOverPadding
	{
		// Thickness is a value type, so the getter returns a copy. To change one side, build a new
		// value, for example new Thickness(4, 0, 4, 0) for left 4, top 0, right 4 and bottom 0,
		// and pass it to the setter.
		get => GetValue(MouseOverPaddingProperty);
		set => SetValue(MouseOverPaddingProperty, value);
	}

	/// <summary>
	/// 内容元素在鼠标按下时候的边距
	/// </summary>
	public Thickness PressedPadding
	{
		// When a button is both hovered and pressed, which padding wins depends on the order of
		// the style selectors that read these properties, not on anything in this class.
		get => GetValue(PressedPaddingProperty);
		set => SetValue(PressedPaddingProperty, value);
	}

	/// <summary>
	/// 角半径
	/// </summary>
	public CornerRadius CornerRadius
    {
        // This property is registered without a default, so it is default(CornerRadius), meaning 0
        // on all four corners, which gives square corners. new CornerRadius(4) rounds all four
        // corners by 4.
        get => GetValue(CornerRadiusProperty); 
        // As with the other properties, assigning here stores a local value that outranks style
        // setters for CornerRadiusProperty on this button.
        set => SetValue(CornerRadiusProperty, value);
	}
}
