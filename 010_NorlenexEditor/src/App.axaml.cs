/*
 * Builds, in code, the control tree that shows one document element: a clipped grid holding a
 * vector path and a text block. Every property is set by a reflection binding, so the element's
 * data context decides the grid's row heights, where the image and text sit, and what they show.
 * Text styling, colour and content come from the element's Parent. The font size passes through a
 * theme converter together with the document's display and layout scales.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

#nullable disable
public partial class App : Application
{
    // Builds the view of a document element: a vector image with an optional text line below or over it
    internal Control BuildElementView()
    {
        var nameScope = new NameScope();

        var layoutGrid = new Grid
        {
            Name = "LayoutGrid",
            ClipToBounds = true
        };
        // The grid carries its own name scope, and each child is registered in it, so the named
        // parts can be found by name starting from the returned grid.
        NameScope.SetNameScope(layoutGrid, nameScope);
        nameScope.Register("LayoutGrid", layoutGrid);

        var row0 = new RowDefinition();
        // Both row heights come from the data context, so the bound element alone decides how
        // space is split between image and text.
        row0.Bind(RowDefinition.HeightProperty, new ReflectionBinding("Row0Height"));
        layoutGrid.RowDefinitions.Add(row0);

        var row1 = new RowDefinition();
        row1.Bind(RowDefinition.HeightProperty, new ReflectionBinding("Row1Height"));
        layoutGrid.RowDefinitions.Add(row1);

        var image = new Avalonia.Controls.Shapes.Path
        {
            Name = "Image",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Stretch = Stretch.Fill,
            UseLayoutRounding = false
        };
        layoutGrid.Children.Add(image);
        nameScope.Register("Image", image);
        // The row and row span are bound separately, so the image can take one row or span both
        // and lie under the text.
        image.Bind(Grid.RowProperty, new ReflectionBinding("ImageRow"));
        image.Bind(Grid.RowSpanProperty, new ReflectionBinding("ImageRowSpan"));
        image.Bind(Avalonia.Controls.Shapes.Path.DataProperty, new ReflectionBinding("Geometry"));
        image.Bind(Avalonia.Controls.Shapes.Shape.FillProperty, new ReflectionBinding("Parent.DisplayForeground"));
        // With Stretch.Fill and layout rounding off, the geometry is scaled to fill its cell, and
        // aliased edges draw it without anti-aliasing.
        RenderOptions.SetEdgeMode(image, EdgeMode.Aliased);

        var textBlock = new TextBlock
        {
            Name = "TextBlock",
            Margin = new Thickness(0, 0, 0, 0),
            Padding = new Thickness(0, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
        };
        layoutGrid.Children.Add(textBlock);
        nameScope.Register("TextBlock", textBlock);
        textBlock.Bind(Grid.RowProperty, new ReflectionBinding("TextRow"));
        textBlock.Bind(TextBlock.FontFamilyProperty, new ReflectionBinding("Parent.FontFamily"));
        textBlock.Bind(TextBlock.FontStyleProperty, new ReflectionBinding("Parent.FontStyle"));
        textBlock.Bind(TextBlock.FontWeightProperty, new ReflectionBinding("Parent.FontWeight"));
        textBlock.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("Parent.DisplayForeground"));
        textBlock.Bind(Visual.IsVisibleProperty, new ReflectionBinding("ShowText"));
        textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding("Parent.Text"));
        textBlock.Bind(TextBlock.TextAlignmentProperty, new ReflectionBinding("Parent.TextAlignment"));
        textBlock.Bind(TextBlock.TextDecorationsProperty, new ReflectionBinding("Parent.TextDecorations"));

        // The converter is looked up for the current theme variant. The as cast leaves Converter
        // null if no resource is found or it is not a multi-value converter.
        TryGetResource("DisplayFontSizeConverter", ActualThemeVariant, out var converter);
        var fontSizeBinding = new MultiBinding
        {
            Converter = converter as IMultiValueConverter
        };
        // The order of these three bindings is the order of the values the converter receives:
        // font size, display scale, layout scale.
        fontSizeBinding.Bindings.Add(new ReflectionBinding { Path = "Parent.FontSize" });
        fontSizeBinding.Bindings.Add(new ReflectionBinding { Path = "Parent.OwnerDocument.FontSizeDisplayScale" });
        fontSizeBinding.Bindings.Add(new ReflectionBinding { Path = "Parent.OwnerDocument.LayoutScale" });
        textBlock.Bind(TextBlock.FontSizeProperty, fontSizeBinding);

        return layoutGrid;
    }
}
#nullable restore
