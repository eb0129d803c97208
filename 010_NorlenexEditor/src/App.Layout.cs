/*
 * Builds the items control that lays out a document's Elements on a Canvas, with each item
 * container taking its position, size, stacking order and visibility from bindings to its element.
 * Left, Top, Width and Height each go through CreateScaledBinding, while ZIndex is bound
 * unchanged.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Norlenex.Document.Views;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    /// <summary>
    /// Creates the panel that places the document elements on a canvas at the document's layout scale.
    /// </summary>
    internal CombinationItemsControl CreateElementsPanel()
    {
        var elementsPanel = new CombinationItemsControl
        {
            Name = "ElementsPanel",
            Padding = new Thickness(0, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Background = null,
            ClipToBounds = false,
            FocusAdorner = null,
        };
        // Items come from Elements on the inherited DataContext; each item then becomes its
        // container's DataContext, which the theme bindings below resolve against.
        elementsPanel.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Elements"));
        // Disabling both bars keeps any ScrollViewer in the control's template from scrolling the
        // canvas or measuring it unbounded.
        ScrollViewer.SetHorizontalScrollBarVisibility(elementsPanel, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(elementsPanel, ScrollBarVisibility.Disabled);

        var containerTheme = new ControlTheme(typeof(ContentPresenter));
        // Canvas.Left and Canvas.Top only take effect because the items panel below is a Canvas.
        containerTheme.Setters.Add(new Setter(Canvas.LeftProperty, CreateScaledBinding("Left")));
        containerTheme.Setters.Add(new Setter(Canvas.TopProperty, CreateScaledBinding("Top")));
        containerTheme.Setters.Add(new Setter(Layoutable.WidthProperty, CreateScaledBinding("Width")));
        containerTheme.Setters.Add(new Setter(Layoutable.HeightProperty, CreateScaledBinding("Height")));
        containerTheme.Setters.Add(new Setter(Visual.ZIndexProperty, new ReflectionBinding("ZIndex")));
        containerTheme.Setters.Add(new Setter(Visual.ClipToBoundsProperty, false));
        // With RelativeUnit.Absolute the origin sits half a pixel from the top-left corner, not at
        // the centre.
        containerTheme.Setters.Add(new Setter(Visual.RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Absolute)));

        // The converter gets the document's IsReadOnly first and the element's IsPrint second, in
        // the order added.
        var visibilityBinding = new MultiBinding
        {
            Converter = (IMultiValueConverter?)this.FindResource("MultiConditionToVisibility")
        };
        visibilityBinding.Bindings.Add(new ReflectionBinding("OwnerDocument.IsReadOnly"));
        visibilityBinding.Bindings.Add(new ReflectionBinding("IsPrint"));
        containerTheme.Setters.Add(new Setter(Visual.IsVisibleProperty, visibilityBinding));

        elementsPanel.ItemContainerTheme = containerTheme;
        // A fully transparent brush, unlike a null background, keeps the whole canvas
        // hit-testable.
        elementsPanel.ItemsPanel = new FuncTemplate<Panel?>(() => new Canvas
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            ClipToBounds = false,
            FocusAdorner = null,
        });

        return elementsPanel;
    }

    /// <summary>
    /// Binds a value of the element and scales it by the owning document's layout scale.
    /// </summary>
    private MultiBinding CreateScaledBinding(string path)
    {
        var binding = new MultiBinding
        {
            Converter = (IMultiValueConverter?)this.FindResource("LayoutScaleConverter")
        };
        // The converter receives this element value at index 0 and the scale at index 1.
        binding.Bindings.Add(new ReflectionBinding(path));
        binding.Bindings.Add(new ReflectionBinding("OwnerDocument.LayoutScale"));
        return binding;
    }
}
