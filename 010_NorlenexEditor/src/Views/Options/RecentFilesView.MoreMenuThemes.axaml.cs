/*
 * Builds Avalonia control themes in code for the recent-files options view: one for flyout
 * presenters and one for menu-style EasyColorButton items. The flyout presenter theme strips
 * padding, minimum sizes, background, border and corners, and swaps in a template that is a bare
 * ContentPresenter showing whatever the flyout carries. The menu button theme extends the
 * "Panel.Theme.Button" resource found from this view, and points every brush at MenuItem.Button.*
 * resource keys through the shared ResourceSetter helper. Because those setters use dynamic
 * resources, the brushes follow later resource changes instead of freezing the values present when
 * the theme is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor.Views.Options;

public partial class RecentFilesView : UserControl
{
    /// <summary>
    /// Static because nothing here depends on the view's resources; the theme leaves spacing and
    /// decoration to the flyout's content.
    /// </summary>
    private static ControlTheme CreateFlyoutPresenterTheme()
    {
        var theme = new ControlTheme(typeof(FlyoutPresenter));
        theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(Layoutable.MinWidthProperty, 0d));
        theme.Setters.Add(new Setter(Layoutable.MinHeightProperty, 0d));
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
        theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)));
        // The factory runs once per templated presenter, so each flyout gets its own
        // ContentPresenter; one shared instance could not be parented by two presenters.
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
            new FuncControlTemplate<FlyoutPresenter>((_, _) => CreateFlyoutPresenterContent())));
        return theme;
    }

    private static Control CreateFlyoutPresenterContent()
    {
        var presenter = new ContentPresenter();
        // Template priority makes these act like values from a XAML template, so styles or local
        // values on the presenter can still override them.
        presenter.SetValue(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
        presenter.SetValue(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
        // TemplateBinding reads from the templated parent (the FlyoutPresenter), so the flyout's
        // Content and ContentTemplate flow straight through with no extra wrapper.
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty), BindingPriority.Template);
        presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty), BindingPriority.Template);
        return presenter;
    }

    /// <summary>
    /// An instance method because FindResource searches upward from this control, so the base theme
    /// must be reachable from the view when this runs.
    /// </summary>
    private ControlTheme CreateMenuButtonTheme()
    {
        // If the key is missing or is not a ControlTheme, the cast yields null and the theme has
        // no base, keeping only the setters below.
        var theme = new ControlTheme(typeof(EasyColorButton))
        {
            BasedOn = this.FindResource("Panel.Theme.Button") as ControlTheme
        };

        theme.Setters.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "MenuItem.Button.Foreground"));
        theme.Setters.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "MenuItem.Button.Background"));
        theme.Setters.Add(ResourceSetter(TemplatedControl.BorderBrushProperty, "MenuItem.Button.Background"));

        // Checked, mouse-over and pressed states all share the Pressed foreground; only the
        // unchecked and disabled states differ.
        theme.Setters.Add(ResourceSetter(EasyColorButton.CheckedForegroundProperty, "MenuItem.Button.Foreground.Pressed"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.UnCheckedForegroundProperty, "MenuItem.Button.Foreground"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.MouseOverForegroundProperty, "MenuItem.Button.Foreground.Pressed"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.PressedForegroundProperty, "MenuItem.Button.Foreground.Pressed"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.DisableForegroundProperty, "MenuItem.Button.Foreground.Disable"));

        theme.Setters.Add(ResourceSetter(EasyColorButton.CheckedBackgroundProperty, "MenuItem.Button.Background.MouseOver"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.UnCheckedBackgroundProperty, "MenuItem.Button.Background"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.MouseOverBackgroundProperty, "MenuItem.Button.Background.MouseOver"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.PressedBackgroundProperty, "MenuItem.Button.Background.MouseOver"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.DisableBackgroundProperty, "MenuItem.Button.Background.Disable"));

        // Border brushes reuse the background keys for each state, so the border matches the fill.
        theme.Setters.Add(ResourceSetter(EasyColorButton.CheckedBorderBrushProperty, "MenuItem.Button.Background.MouseOver"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.UnCheckedBorderBrushProperty, "MenuItem.Button.Background"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.MouseOverBorderBrushProperty, "MenuItem.Button.Background.MouseOver"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.PressedBorderBrushProperty, "MenuItem.Button.Background.MouseOver"));
        theme.Setters.Add(ResourceSetter(EasyColorButton.DisableBorderBrushProperty, "MenuItem.Button.Background.Disable"));

        // A fixed 32-unit height with stretched width and left-aligned content gives full-width
        // list rows.
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 13d));
        theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 32d));
        theme.Setters.Add(new Setter(EasyColorButton.ContentMarginProperty, new Thickness(12, 0, 12, 0)));
        theme.Setters.Add(new Setter(EasyColorButton.CornerRadiusProperty, new CornerRadius(4)));
        theme.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        // The tooltip binds by name to the button's own Content, so hovering shows the same
        // content the button displays.
        theme.Setters.Add(new Setter(ToolTip.TipProperty, new ReflectionBinding("Content")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.Self),
            Mode = BindingMode.OneWay
        }));

        return theme;
    }

    /// <summary>
    /// Wraps a key in a DynamicResourceExtension, so the value is looked up from the styled
    /// control's resources and updated when that resource changes.
    /// </summary>
    private static Setter ResourceSetter(AvaloniaProperty property, string resourceKey)
    {
        return new Setter(property, new DynamicResourceExtension(resourceKey));
    }
}
