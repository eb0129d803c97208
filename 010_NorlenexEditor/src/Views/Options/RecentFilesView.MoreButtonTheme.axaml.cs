/*
 * Builds in code the control theme for a 32×32 rounded icon button, plus two small converter
 * factories. CreateMoreButtonTheme sets base sizes, brushes and the template, then adds one nested
 * style per interaction state, each built by CreateStateStyle. The template from
 * CreateMoreButtonTemplate is a Border holding a Path icon, and both read the button's values
 * through template bindings. As a result, a state style that changes Background or Foreground on
 * the button repaints the Border and the icon fill.
 */
namespace norlenex.Editor.Views.Options {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Shapes;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.Styling;
    using Norlenex.Document.Views.Converters;
    
    
    public partial class RecentFilesView : global::Avalonia.Controls.UserControl {
        
        /// <summary>
        /// Returns a new converter instance on every call, so callers never share one.
        /// </summary>
        private static ReverseBoolConverter CreateReverseBoolConverter()
        {
            return new ReverseBoolConverter();
        }

        private static SolidColorBrushToColorConverter CreateSolidColorBrushToColorConverter()
        {
            return new SolidColorBrushToColorConverter();
        }

        /// <summary>
        /// Width, Height and their minimums are all pinned to 32, so layout cannot shrink the
        /// button below that square.
        /// </summary>
        private static ControlTheme CreateMoreButtonTheme()
        {
            ControlTheme theme = new ControlTheme(typeof(Button));
            theme.Setters.Add(new Setter(Layoutable.WidthProperty, 32d));
            theme.Setters.Add(new Setter(Layoutable.HeightProperty, 32d));
            theme.Setters.Add(new Setter(Layoutable.MinWidthProperty, 32d));
            theme.Setters.Add(new Setter(Layoutable.MinHeightProperty, 32d));
            theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)));
            theme.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            // A null focus adorner means no separate focus visual is drawn around the button.
            theme.Setters.Add(new Setter(Control.FocusAdornerProperty, null));
            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("DropDown.Button.Background")));
            theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("DropDown.Button.Foreground")));
            // BorderBrush uses the same key as Background, so any border matches the fill. The
            // thickness is also zero here.
            theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("DropDown.Button.Background")));
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            theme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(5d, 5d, 5d, 5d)));
            theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            theme.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            // The template factory runs each time the template is applied, building a fresh Border
            // and Path tree per button.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<Button>(CreateMoreButtonTemplate)));

            // When several states are active at once, the later-added style wins. Pressed
            // therefore overrides pointer-over, and disabled, added last, overrides all the
            // others.
            theme.Children.Add(CreateStateStyle(":pointerover", "DropDown.Button.Background.MouseOver", "DropDown.Button.Foreground.MouseOver"));
            theme.Children.Add(CreateStateStyle(":pressed", "DropDown.Button.Background.Pressed", "DropDown.Button.Foreground.Pressed"));
            // An open flyout reuses the pressed keys, so the button looks held down while its menu
            // is shown.
            theme.Children.Add(CreateStateStyle(":flyout-open", "DropDown.Button.Background.Pressed", "DropDown.Button.Foreground.Pressed"));
            theme.Children.Add(CreateStateStyle(":disabled", "DropDown.Button.Background.Disable", "DropDown.Button.Foreground.Disable"));
            return theme;
        }

        /// <summary>
        /// Takes a pseudo-class such as ":pointerover" and returns a style that swaps Background,
        /// Foreground and BorderBrush to the given resource keys while that class is on the button.
        /// </summary>
        private static Style CreateStateStyle(string pseudoClass, string backgroundKey, string foregroundKey)
        {
            // Nesting anchors the selector to the themed Button itself, not to a descendant.
            Style style = new Style(x => x.Nesting().Class(pseudoClass));
            style.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension(backgroundKey)));
            style.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(foregroundKey)));
            style.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension(backgroundKey)));
            return style;
        }

        /// <summary>
        /// The scope is the template's name scope, in which named parts are registered.
        /// </summary>
        private static Control CreateMoreButtonTemplate(Button button, INameScope scope)
        {
            Border border = new Border
            {
                Name = "PART_Border"
            };
            // Registering the name lets template-part lookups by "PART_Border" find this Border.
            scope.Register("PART_Border", border);
            // Binding the size to the button's Width and Height makes the Border follow the 32×32
            // set by the theme.
            border.Bind(Layoutable.WidthProperty, new TemplateBinding(Layoutable.WidthProperty), BindingPriority.Template);
            border.Bind(Layoutable.HeightProperty, new TemplateBinding(Layoutable.HeightProperty), BindingPriority.Template);
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
            border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty), BindingPriority.Template);
            border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty), BindingPriority.Template);
            border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty), BindingPriority.Template);

            Path icon = new Path();
            border.Child = icon;
            icon.SetValue(Layoutable.WidthProperty, 16d, BindingPriority.Template);
            icon.SetValue(Layoutable.HeightProperty, 16d, BindingPriority.Template);
            icon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            icon.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // The geometry is looked up once, when the template is built. If the key is missing or
            // is not a Geometry, `as` yields null and the Path draws nothing.
            icon.SetValue(Path.DataProperty, button.FindResource("Geometrys.Icons.Home.Option.More") as Geometry, BindingPriority.Template);
            // Fill tracks the button's Foreground, so the state styles recolour the icon with no
            // setters of their own.
            icon.Bind(Shape.FillProperty, new TemplateBinding(TemplatedControl.ForegroundProperty), BindingPriority.Template);
            icon.SetValue(Shape.StretchProperty, Stretch.Uniform, BindingPriority.Template);
            icon.SetValue(Shape.StrokeThicknessProperty, 0d, BindingPriority.Template);
            return border;
        }
    }
}
