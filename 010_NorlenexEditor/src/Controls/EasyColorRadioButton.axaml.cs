/*
 * Extends the stock radio button with Avalonia styled properties that hold brushes, thicknesses, a
 * corner radius and an icon flag. The brush properties cover the states checked, unchecked, null
 * checked, mouse-over, pressed and disabled, each in icon, content and border variants. Each
 * property is a static StyledProperty registered with a default value, plus a CLR wrapper that
 * only calls GetValue and SetValue, so values pass through Avalonia's property system and can come
 * from XAML, styles or bindings. The class keeps no instance state of its own, overrides nothing
 * and reads none of these values itself; they matter only where a template or style binds to them.
 * No call order is required, since every property already has a usable default when the control is
 * constructed.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace norlenex.Editor.Controls;
/// <summary>
/// Adds only property declarations to RadioButton, so checking, grouping and click handling stay
/// those of the base class. Names pair a state prefix (Checked, UnChecked, NullChecked, MouseOver,
/// Pressed, Disable) with a target (IconForeground, IconBackground, Foreground, Background,
/// BorderBrush, Padding). Adding a state takes both a static registration and a matching wrapper,
/// and nameof keeps the registered name equal to the wrapper's name so XAML and bindings can find
/// it.
/// </summary>
public class EasyColorRadioButton : RadioButton
{
    #region IconForeground 属性
    /// <summary>
    /// Runs once per type, when the static fields initialize, so this SolidColorBrush object is
    /// created only once. Every instance that leaves the property unset gets that same brush
    /// object, and changing its Color in place would show on all of them. Alpha 255 makes the
    /// colour fully opaque, and 239, 239, 239 has equal channels, so it is a light gray.
    /// </summary>
    public static readonly StyledProperty<Brush> IconForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(IconForeground),
            new SolidColorBrush(Color.FromArgb(255, 239, 239, 239)));
    /// <summary>
    /// Icon的前景色
    /// </summary>
    public Brush IconForeground
    {
        // Returns the effective value from the property system. A locally set value outranks a
        // style setter, and with neither present the registered default comes back.
        get { return GetValue(IconForegroundProperty); }
        // Stores a local value, and the property system raises a change notification when the
        // value differs, which bindings and styles observe. The property is typed as Brush rather
        // than IBrush, so only objects deriving from Brush fit.
        set { SetValue(IconForegroundProperty, value); }
    }
    #endregion

    #region IconBackground 属性
    /// <summary>
    /// The default 221, 221, 221 is a slightly darker gray than IconForeground's 239, so with
    /// defaults the icon foreground is lighter than its background.
    /// </summary>
    public static readonly StyledProperty<Brush> IconBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(IconBackground),
            new SolidColorBrush(Color.FromArgb(255, 221, 221, 221)));
    /// <summary>
    /// Icon的背景色
    /// </summary>
    public Brush IconBackground
    {
        get { return GetValue(IconBackgroundProperty); }
        set { SetValue(IconBackgroundProperty, value); }
    }
    #endregion

    #region CheckedIconForeground 属性
    /// <summary>
    /// The checked default 48, 48, 48 is far darker than the unchecked 239, 239, 239, so the two
    /// states contrast without any setup.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedIconForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(CheckedIconForeground),
            new SolidColorBrush(Color.FromArgb(255, 48, 48, 48)));
    /// <summary>
    /// Icon在被选中时的前景色
    /// </summary>
    public Brush CheckedIconForeground
    {
        get { return GetValue(CheckedIconForegroundProperty); }
        set { SetValue(CheckedIconForegroundProperty, value); }
    }
    #endregion

    #region NullCheckedIconForeground 属性
    /// <summary>
    /// Its default equals UnCheckedIconForeground's 239, 239, 239, so these two states give the
    /// same icon foreground until one of them is set.
    /// </summary>
    public static readonly StyledProperty<Brush> NullCheckedIconForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(NullCheckedIconForeground),
            new SolidColorBrush(Color.FromArgb(255, 239, 239, 239)));
    /// <summary>
    /// Icon在要被选中时的前景色
    /// </summary>
    public Brush NullCheckedIconForeground
    {
        get { return GetValue(NullCheckedIconForegroundProperty); }
        set { SetValue(NullCheckedIconForegroundProperty, value); }
    }
    #endregion

    #region UnCheckedIconForeground 属性
    /// <summary>
    /// Shares its default with IconForeground, but the two are separate properties, so setting one
    /// leaves the other at 239, 239, 239.
    /// </summary>
    public static readonly StyledProperty<Brush> UnCheckedIconForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(UnCheckedIconForeground),
            new SolidColorBrush(Color.FromArgb(255, 239, 239, 239)));
    /// <summary>
    /// Icon在未被选中时的前景色
    /// </summary>
    public Brush UnCheckedIconForeground
    {
        get { return GetValue(UnCheckedIconForegroundProperty); }
        set { SetValue(UnCheckedIconForegroundProperty, value); }
    }
    #endregion

    #region MouseOverIconForeground 属性
    /// <summary>
    /// 0, 0, 0 is opaque black, the same as PressedIconForeground, so mouse-over and pressed look
    /// alike in the icon foreground until one of them is changed.
    /// </summary>
    public static readonly StyledProperty<Brush> MouseOverIconForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(MouseOverIconForeground),
            new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)));
    /// <summary>
    /// Icon在鼠标划过时的前景色
    /// </summary>
    public Brush MouseOverIconForeground
    {
        get { return GetValue(MouseOverIconForegroundProperty); }
        set { SetValue(MouseOverIconForegroundProperty, value); }
    }
    #endregion

    #region PressedIconForeground 属性
    public static readonly StyledProperty<Brush> PressedIconForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(PressedIconForeground),
            new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)));
    /// <summary>
    /// Icon在按下时的前景色
    /// </summary>
    public Brush PressedIconForeground
    {
        get { return GetValue(PressedIconForegroundProperty); }
        set { SetValue(PressedIconForegroundProperty, value); }
    }
    #endregion

    #region DisableIconForeground 属性
    /// <summary>
    /// 131, 131, 131 is a mid gray, between the unchecked default of 239 and the checked default of
    /// 48.
    /// </summary>
    public static readonly StyledProperty<Brush> DisableIconForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(DisableIconForeground),
            new SolidColorBrush(Color.FromArgb(255, 131, 131, 131)));
    /// <summary>
    /// Icon在禁用时的前景色
    /// </summary>
    public Brush DisableIconForeground
    {
        get { return GetValue(DisableIconForegroundProperty); }
        set { SetValue(DisableIconForegroundProperty, value); }
    }
    #endregion

    #region CheckedIconBackground属性
    /// <summary>
    /// In 188, 221, 238 the blue channel is highest, giving a tint rather than a gray.
    /// CheckedBackground registers the same default, so icon and content backgrounds match at first
    /// but are set independently.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedIconBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(CheckedIconBackground),
            new SolidColorBrush(Color.FromArgb(255, 188, 221, 238)));
    /// <summary>
    /// Icon在被选中时的背景色
    /// </summary>
    public Brush CheckedIconBackground
    {
        get { return GetValue(CheckedIconBackgroundProperty); }
        set { SetValue(CheckedIconBackgroundProperty, value); }
    }
    #endregion

    #region NullCheckedIconBackground属性
    /// <summary>
    /// NullChecked exists only among the icon brushes; the content foreground, background and
    /// border groups have no NullChecked property. Its default copies UnCheckedIconBackground's
    /// 221, 221, 221.
    /// </summary>
    public static readonly StyledProperty<Brush> NullCheckedIconBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(NullCheckedIconBackground),
            new SolidColorBrush(Color.FromArgb(255, 221, 221, 221)));
    /// <summary>
    /// Icon在要被选中时的背景色
    /// </summary>
    public Brush NullCheckedIconBackground
    {
        get { return GetValue(NullCheckedIconBackgroundProperty); }
        set { SetValue(NullCheckedIconBackgroundProperty, value); }
    }
    #endregion

    #region UnCheckedIconBackground属性
    public static readonly StyledProperty<Brush> UnCheckedIconBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(UnCheckedIconBackground),
            new SolidColorBrush(Color.FromArgb(255, 221, 221, 221)));
    /// <summary>
    /// Icon在未被选中时的背景色
    /// </summary>
    public Brush UnCheckedIconBackground
    {
        get { return GetValue(UnCheckedIconBackgroundProperty); }
        set { SetValue(UnCheckedIconBackgroundProperty, value); }
    }
    #endregion

    #region MouseOverIconBackground属性
    /// <summary>
    /// 190, 230, 253 and PressedIconBackground's 196, 229, 246 differ by at most 7 per channel, so
    /// the mouse-over and pressed backgrounds look close by default.
    /// </summary>
    public static readonly StyledProperty<Brush> MouseOverIconBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(MouseOverIconBackground),
            new SolidColorBrush(Color.FromArgb(255, 190, 230, 253)));
    /// <summary>
    /// Icon在鼠标划过时的背景色
    /// </summary>
    public Brush MouseOverIconBackground
    {
        get { return GetValue(MouseOverIconBackgroundProperty); }
        set { SetValue(MouseOverIconBackgroundProperty, value); }
    }
    #endregion

    #region PressedIconBackground属性
    public static readonly StyledProperty<Brush> PressedIconBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(PressedIconBackground),
            new SolidColorBrush(Color.FromArgb(255, 196, 229, 246)));
    /// <summary>
    /// Icon在按下时的背景色
    /// </summary>
    public Brush PressedIconBackground
    {
        get { return GetValue(PressedIconBackgroundProperty); }
        set { SetValue(PressedIconBackgroundProperty, value); }
    }
    #endregion

    #region DisableIconBackground属性
    /// <summary>
    /// 244, 244, 244 is the lightest gray default among the backgrounds, above the 221 used for
    /// unchecked.
    /// </summary>
    public static readonly StyledProperty<Brush> DisableIconBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(DisableIconBackground),
            new SolidColorBrush(Color.FromArgb(255, 244, 244, 244)));
    /// <summary>
    /// Icon在禁用时的背景色
    /// </summary>
    public Brush DisableIconBackground
    {
        get { return GetValue(DisableIconBackgroundProperty); }
        set { SetValue(DisableIconBackgroundProperty, value); }
    }
    #endregion

    #region CheckedForeground 属性
    /// <summary>
    /// Starts the content group, whose defaults copy the matching icon properties one for one; for
    /// example, checked is 48, 48, 48 and unchecked is 239, 239, 239 in both groups.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(CheckedForeground),
            new SolidColorBrush(Color.FromArgb(255, 48, 48, 48)));
    /// <summary>
    /// 在被选中时的前景色
    /// </summary>
    public Brush CheckedForeground
    {
        get { return GetValue(CheckedForegroundProperty); }
        set { SetValue(CheckedForegroundProperty, value); }
    }
    #endregion

    #region UnCheckedForeground 属性
    public static readonly StyledProperty<Brush> UnCheckedForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(UnCheckedForeground),
            new SolidColorBrush(Color.FromArgb(255, 239, 239, 239)));
    /// <summary>
    /// 在未被选中时的前景色
    /// </summary>
    public Brush UnCheckedForeground
    {
        get { return GetValue(UnCheckedForegroundProperty); }
        set { SetValue(UnCheckedForegroundProperty, value); }
    }
    #endregion

    #region MouseOverForeground 属性
    /// <summary>
    /// As with the icon brushes, mouse-over and pressed foregrounds both default to opaque black.
    /// </summary>
    public static readonly StyledProperty<Brush> MouseOverForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(MouseOverForeground),
            new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)));
    /// <summary>
    /// 在鼠标划过时的前景色
    /// </summary>
    public Brush MouseOverForeground
    {
        get { return GetValue(MouseOverForegroundProperty); }
        set { SetValue(MouseOverForegroundProperty, value); }
    }
    #endregion

    #region PressedForeground 属性
    public static readonly StyledProperty<Brush> PressedForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(PressedForeground),
            new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)));
    /// <summary>
    /// 在按下时的前景色
    /// </summary>
    public Brush PressedForeground
    {
        get { return GetValue(PressedForegroundProperty); }
        set { SetValue(PressedForegroundProperty, value); }
    }
    #endregion

    #region DisableForeground 属性
    /// <summary>
    /// Uses the same 131, 131, 131 as DisableIconForeground, so a disabled icon and its content
    /// share a foreground unless either one is overridden.
    /// </summary>
    public static readonly StyledProperty<Brush> DisableForegroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(DisableForeground),
            new SolidColorBrush(Color.FromArgb(255, 131, 131, 131)));
    /// <summary>
    /// 在禁用时的前景色
    /// </summary>
    public Brush DisableForeground
    {
        get { return GetValue(DisableForegroundProperty); }
        set { SetValue(DisableForegroundProperty, value); }
    }
    #endregion

    #region CheckedBackground属性
    /// <summary>
    /// Defaults match CheckedIconBackground at 188, 221, 238; changing one does not carry over to
    /// the other.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(CheckedBackground),
            new SolidColorBrush(Color.FromArgb(255, 188, 221, 238)));
    /// <summary>
    /// 在被选中时的背景色
    /// </summary>
    public Brush CheckedBackground
    {
        get { return GetValue(CheckedBackgroundProperty); }
        set { SetValue(CheckedBackgroundProperty, value); }
    }
    #endregion

    #region UnCheckedBackground属性
    public static readonly StyledProperty<Brush> UnCheckedBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(UnCheckedBackground),
            new SolidColorBrush(Color.FromArgb(255, 221, 221, 221)));
    /// <summary>
    /// 在未被选中时的背景色
    /// </summary>
    public Brush UnCheckedBackground
    {
        get { return GetValue(UnCheckedBackgroundProperty); }
        set { SetValue(UnCheckedBackgroundProperty, value); }
    }
    #endregion

    #region MouseOverBackground属性
    public static readonly StyledProperty<Brush> MouseOverBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(MouseOverBackground),
            new SolidColorBrush(Color.FromArgb(255, 190, 230, 253)));
    /// <summary>
    /// 在鼠标划过时的背景色
    /// </summary>
    public Brush MouseOverBackground
    {
        get { return GetValue(MouseOverBackgroundProperty); }
        set { SetValue(MouseOverBackgroundProperty, value); }
    }
    #endregion

    #region PressedBackground属性
    public static readonly StyledProperty<Brush> PressedBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(PressedBackground),
            new SolidColorBrush(Color.FromArgb(255, 196, 229, 246)));
    /// <summary>
    /// 在按下时的背景色
    /// </summary>
    public Brush PressedBackground
    {
        get { return GetValue(PressedBackgroundProperty); }
        set { SetValue(PressedBackgroundProperty, value); }
    }
    #endregion

    #region DisableBackground属性
    public static readonly StyledProperty<Brush> DisableBackgroundProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(DisableBackground),
            new SolidColorBrush(Color.FromArgb(255, 244, 244, 244)));
    /// <summary>
    /// 在禁用时的背景色
    /// </summary>
    public Brush DisableBackground
    {
        get { return GetValue(DisableBackgroundProperty); }
        set { SetValue(DisableBackgroundProperty, value); }
    }
    #endregion

    #region CheckedBorderBrush 属性
    /// <summary>
    /// Border brushes default to darker values than their backgrounds. For example, 36, 90, 131
    /// checked sits against a checked background of 188, 221, 238, so the edge stays visible.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(CheckedBorderBrush),
            new SolidColorBrush(Color.FromArgb(255, 36, 90, 131)));
    /// <summary>
    /// 在被选中时的边框色
    /// </summary>
    public Brush CheckedBorderBrush
    {
        get { return GetValue(CheckedBorderBrushProperty); }
        set { SetValue(CheckedBorderBrushProperty, value); }
    }
    #endregion

    #region UnCheckedBorderBrush 属性
    /// <summary>
    /// 112, 112, 112 is a neutral gray, darker than the 221 unchecked background.
    /// </summary>
    public static readonly StyledProperty<Brush> UnCheckedBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(UnCheckedBorderBrush),
            new SolidColorBrush(Color.FromArgb(255, 112, 112, 112)));
    /// <summary>
    /// 在未被选中时的边框色
    /// </summary>
    public Brush UnCheckedBorderBrush
    {
        get { return GetValue(UnCheckedBorderBrushProperty); }
        set { SetValue(UnCheckedBorderBrushProperty, value); }
    }
    #endregion

    #region MouseOverBorderBrush 属性
    /// <summary>
    /// The mouse-over border 60, 127, 177 is lighter than the pressed border 44, 98, 139 on every
    /// channel, so pressing darkens the edge.
    /// </summary>
    public static readonly StyledProperty<Brush> MouseOverBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(MouseOverBorderBrush),
            new SolidColorBrush(Color.FromArgb(255, 60, 127, 177)));
    /// <summary>
    /// 在鼠标划过时的边框色
    /// </summary>
    public Brush MouseOverBorderBrush
    {
        get { return GetValue(MouseOverBorderBrushProperty); }
        set { SetValue(MouseOverBorderBrushProperty, value); }
    }
    #endregion

    #region PressedBorderBrush 属性
    public static readonly StyledProperty<Brush> PressedBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(PressedBorderBrush),
            new SolidColorBrush(Color.FromArgb(255, 44, 98, 139)));
    /// <summary>
    /// 在按下时的边框色
    /// </summary>
    public Brush PressedBorderBrush
    {
        get { return GetValue(PressedBorderBrushProperty); }
        set { SetValue(PressedBorderBrushProperty, value); }
    }
    #endregion

    #region DisableBorderBrush 属性
    /// <summary>
    /// 173, 178, 181 is nearly gray with slightly more blue, lighter than the unchecked border's
    /// 112.
    /// </summary>
    public static readonly StyledProperty<Brush> DisableBorderBrushProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Brush>(nameof(DisableBorderBrush),
            new SolidColorBrush(Color.FromArgb(255, 173, 178, 181)));
    /// <summary>
    /// 在禁用时的边框色
    /// </summary>
    public Brush DisableBorderBrush
    {
        get { return GetValue(DisableBorderBrushProperty); }
        set { SetValue(DisableBorderBrushProperty, value); }
    }
    #endregion

    #region IconVisibility 属性
    /// <summary>
    /// A bool rather than Avalonia's visibility type, and the default true keeps the icon shown
    /// unless set false. As a StyledProperty&lt;bool&gt;, it can bind straight to a bool property
    /// such as IsVisible.
    /// </summary>
    public static readonly StyledProperty<bool> IconVisibilityProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, bool>(nameof(IconVisibility), true);
    /// <summary>
    /// Icon显示
    /// </summary>
    public bool IconVisibility
    {
        get { return GetValue(IconVisibilityProperty); }
        set { SetValue(IconVisibilityProperty, value); }
    }
    #endregion

    #region ContentMargin属性
    /// <summary>
    /// Thickness(0, 0, 0, 0) takes left, top, right, bottom, so the default adds no space.
    /// Thickness is a struct, so unlike the brush defaults no mutable object is shared between
    /// instances.
    /// </summary>
    public static readonly StyledProperty<Thickness> ContentMarginProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Thickness>(nameof(ContentMargin), new Thickness(0, 0, 0, 0));
    /// <summary>
    /// Content边框
    /// </summary>
    public Thickness ContentMargin
    {
        get { return GetValue(ContentMarginProperty); }
        set { SetValue(ContentMarginProperty, value); }
    }
    #endregion

    #region CheckedPaddingProperty属性
    /// <summary>
    /// Padding is declared only for the checked, mouse-over and pressed states; there is no
    /// unchecked or disabled padding property.
    /// </summary>
    public static readonly StyledProperty<Thickness> CheckedPaddingProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Thickness>(nameof(CheckedPadding), new Thickness(0, 0, 0, 0));
    /// <summary>
    /// 在被选中时边框
    /// </summary>
    public Thickness CheckedPadding
    {
        get { return GetValue(CheckedPaddingProperty); }
        set { SetValue(CheckedPaddingProperty, value); }
    }
    #endregion

    #region MouseOverPaddingProperty属性
    public static readonly StyledProperty<Thickness> MouseOverPaddingProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Thickness>(nameof(MouseOverPadding), new Thickness(0, 0, 0, 0));
    /// <summary>
    /// 在鼠标划过边框
    /// </summary>
    public Thickness MouseOverPadding
    {
        get { return GetValue(MouseOverPaddingProperty); }
        set { SetValue(MouseOverPaddingProperty, value); }
    }
    #endregion

    #region PressedPaddingProperty属性
    /// <summary>
    /// All three padding defaults are zero, so until one is set, a state change alters no spacing
    /// through these properties.
    /// </summary>
    public static readonly StyledProperty<Thickness> PressedPaddingProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, Thickness>(nameof(PressedPadding), new Thickness(0, 0, 0, 0));
    /// <summary>
    /// 在按下时边框
    /// </summary>
    public Thickness PressedPadding
    {
        get { return GetValue(PressedPaddingProperty); }
        set { SetValue(PressedPaddingProperty, value); }
    }
    #endregion

    #region CornerRadius 圆角度属性
    /// <summary>
    /// The four arguments are top-left, top-right, bottom-right and bottom-left, so all zeros give
    /// square corners. The property is registered with this class as owner and carries its own
    /// default.
    /// </summary>
    public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
        AvaloniaProperty.Register<EasyColorRadioButton, CornerRadius>(nameof(CornerRadius), new CornerRadius(0, 0, 0, 0));
    /// <summary>
    /// 圆角度
    /// </summary>
    public CornerRadius CornerRadius
    {
        // Read like the brush wrappers, returning the registered zero radius when no local or
        // style value is present.
        get { return GetValue(CornerRadiusProperty); }
        set { SetValue(CornerRadiusProperty, value); }
    }
    #endregion
}
