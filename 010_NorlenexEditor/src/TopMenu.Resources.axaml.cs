/*
 * Builds in code the themes and converters the top toolbar tray uses for its buttons: a centred
 * caption text theme, an icon path theme whose fill and stroke follow the enclosing color button's
 * foreground, and two color-button themes layered on themes looked up from resources. The two
 * button themes are instance methods because they resolve their base theme through FindResource on
 * this tray. The static builders need no lookup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.Converters;
using ToolBarControls.Avalonia;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class TopMenu : ToolBarTray
{
    private static ControlTheme CreateCaptionTextTheme()
    {
        var theme = new ControlTheme(typeof(TextBlock));
        theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center));
        theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        theme.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
        // Puts the caption in the second row of a parent Grid. The 7-unit top margin spaces it
        // from the row above.
        theme.Setters.Add(new Setter(Grid.RowProperty, 1));
        theme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 7, 0, 0)));
        // A dynamic resource reference, so the caption font follows later changes to
        // DefaultFontFamily.
        theme.Setters.Add(new Setter(TextBlock.FontFamilyProperty, new DynamicResourceExtension("DefaultFontFamily")));
        return theme;
    }

    /// <summary>
    /// Each call returns a new binding. It walks up from the themed element to the nearest
    /// EasyColorButton and mirrors that button's Foreground one way, so an icon recolours whenever
    /// the button's foreground changes.
    /// </summary>
    private static ReflectionBinding CreateButtonForegroundBinding()
    {
        return new ReflectionBinding
        {
            Path = "Foreground",
            Mode = BindingMode.OneWay,
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(EasyColorButton),
                AncestorLevel = 1
            }
        };
    }

    private static ControlTheme CreateIconPathTheme()
    {
        var theme = new ControlTheme(typeof(Path));
        // With zero stroke thickness the stroke binding does not widen the outline.
        // Stretch.Uniform scales the geometry to fit the 21×21 box and keeps its aspect ratio.
        theme.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 0d));
        theme.Setters.Add(new Setter(Layoutable.WidthProperty, 21d));
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 21d));
        theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center));
        theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        theme.Setters.Add(new Setter(Shape.StretchProperty, Stretch.Uniform));
        theme.Setters.Add(new Setter(Shape.FillProperty, CreateButtonForegroundBinding()));
        theme.Setters.Add(new Setter(Shape.StrokeProperty, CreateButtonForegroundBinding()));
        return theme;
    }

    private ControlTheme CreateMenuColorButtonTheme()
    {
        // If the base key is missing or is not a ControlTheme, the as-cast gives null. The theme
        // then has no base, and only the setters below apply.
        var theme = new ControlTheme(typeof(EasyColorButton))
        {
            BasedOn = this.FindResource("ToolBar.Menu.Button") as ControlTheme
        };
        theme.Setters.Add(new Setter(Layoutable.MinWidthProperty, 45d));
        theme.Setters.Add(new Setter(Layoutable.MaxWidthProperty, 200d));
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 57d));
        theme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(9, 1, 9, 1)));
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 12d));
        theme.Setters.Add(new Setter(EasyColorButton.CornerRadiusProperty, new CornerRadius(2)));
        theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)));

        // A nested :pointerover style replaces background and border while the pointer is over the
        // button. The resource keys are used exactly as spelled.
        var pointerOver = new Style(x => x.Nesting().Class(":pointerover"));
        pointerOver.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Tool.Button.Foreground.MouseOver.Tranparent")));
        pointerOver.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Tool.Button.Foreground.MouseOver")));
        theme.Children.Add(pointerOver);
        return theme;
    }

    private ControlTheme CreatePanelColorButtonTheme()
    {
        // Uses the same null fallback as the menu theme. Compared with it, this theme has no
        // MaxWidth, a height of 43 instead of 57, corner radius 5 instead of 2, and no border.
        var theme = new ControlTheme(typeof(EasyColorButton))
        {
            BasedOn = this.FindResource("Panel.Theme.Button") as ControlTheme
        };
        theme.Setters.Add(new Setter(Layoutable.MinWidthProperty, 45d));
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 43d));
        theme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(9, 1, 9, 1)));
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 12d));
        theme.Setters.Add(new Setter(EasyColorButton.CornerRadiusProperty, new CornerRadius(5)));
        theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        return theme;
    }

    /// <summary>
    /// Each call returns a new converter instance.
    /// </summary>
    private static ReverseBoolConverter CreateReverseBoolConverter()
    {
        return new ReverseBoolConverter();
    }

    private static SolidColorBrushToColorConverter CreateBrushToColorConverter()
    {
        return new SolidColorBrushToColorConverter();
    }
}
