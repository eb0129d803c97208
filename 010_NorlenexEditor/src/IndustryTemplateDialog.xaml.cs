/*
 * Builds, in code, the converters, themes and templates this dialog's controls use. The two text
 * themes start from the "TextBlock.Element.Property.Panel.Header" theme looked up from this
 * window, so they are instance methods. The other factories are static and depend on no window
 * state. The control template nests an items presenter in a scroll viewer inside a border, and
 * takes its brushes, thickness, padding and items panel from the control it templates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Norlenex.Document.Views.Converters;
using norlenex.Editor.Controls;
using ReflectionBinding = Avalonia.Data.Binding;
using System;

namespace norlenex.Editor;

public partial class IndustryTemplateDialog : SimpleWindow
{
    /// <summary>
    /// Each call returns a new converter instance, so callers never share one.
    /// </summary>
    private static ReverseBoolConverter CreateReverseBoolConverter()
    {
        return new ReverseBoolConverter();
    }

    private static SolidColorBrushToColorConverter CreateSolidColorBrushToColorConverter()
    {
        return new SolidColorBrushToColorConverter();
    }

    private ControlTheme CreateTitleTextTheme()
    {
        // If the header key is not found or is not a ControlTheme, BasedOn is null and only the
        // two setters below apply.
        return new ControlTheme(typeof(TextBlock))
        {
            BasedOn = this.FindResource("TextBlock.Element.Property.Panel.Header") as ControlTheme,
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Menu.Button.Foreground.White")),
                new Setter(TextBlock.FontSizeProperty, 18.0),
            }
        };
    }

    private ControlTheme CreatePanelHeaderTextTheme()
    {
        return new ControlTheme(typeof(TextBlock))
        {
            BasedOn = this.FindResource("TextBlock.Element.Property.Panel.Header") as ControlTheme,
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Panel.Header.Foreground")),
                new Setter(TextBlock.FontSizeProperty, 16.0),
            }
        };
    }

    private static IDataTemplate CreateNameItemTemplate()
    {
        // The item and name scope arguments are ignored. The Name binding resolves by reflection
        // against the item that becomes the DataContext, so any object with a Name property
        // displays.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock
            {
                Margin = new Thickness(5.0, 0.0, 0.0, 0.0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));

            var grid = new Grid();
            grid.Children.Add(textBlock);
            return grid;
        });
    }

    private static ITemplate<Panel?> CreateHorizontalItemsPanel()
    {
        return new FuncTemplate<Panel?>(() => new StackPanel
        {
            Orientation = Orientation.Horizontal,
        });
    }

    private static IControlTemplate CreateItemsControlTemplate()
    {
        return new FuncControlTemplate<ItemsControl>((_, scope) =>
        {
            var border = new Border
            {
                Name = "Bd",
                Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
                UseLayoutRounding = true,
            };
            // Registering the border as "Bd" in the template scope is what lets the ElementName
            // binding on the scroll viewer find it.
            scope.Register("Bd", border);
            // Template priority means a value set at a higher priority, such as a local value,
            // overrides the one taken from the templated control.
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
            border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty), BindingPriority.Template);
            border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty), BindingPriority.Template);

            var scrollViewer = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            // The scroll viewer's width follows the border's Width. The name scope is held only
            // through a weak reference.
            scrollViewer.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width") { ElementName = "Bd", NameScope = new WeakReference<INameScope?>(scope) });
            scrollViewer.Bind(TemplatedControl.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty), BindingPriority.Template);
            border.Child = scrollViewer;

            var itemsPresenter = new ItemsPresenter
            {
                Margin = new Thickness(0.0, 0.0, 0.0, 17.0),
            };
            // The presenter uses whatever ItemsPanel the control sets. With
            // CreateHorizontalItemsPanel, items form one row that scrolls sideways when wider than
            // the viewer.
            itemsPresenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty), BindingPriority.Template);
            itemsPresenter.Bind(Layoutable.UseLayoutRoundingProperty, new TemplateBinding(Layoutable.UseLayoutRoundingProperty), BindingPriority.Template);
            scrollViewer.Content = itemsPresenter;

            return border;
        });
    }
}
