/*
 * Builds, in code, the control tree that shows a barcode element: an outer grid holding a main
 * grid, which holds a Path for the bars and a TextBlock for the text. Nearly every property is
 * bound by reflection path to the inherited data context, so row heights, placement, geometry,
 * text and styling all follow that object. Each element is registered by name in a scope attached
 * to the outer grid, and the outer grid is what the caller receives.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    private Control BuildBarCodeElementLayout()
    {
        // Each call makes a fresh scope, so the names in one built copy never clash with those in
        // another.
        var nameScope = new NameScope();

        var layoutGrid = new Grid
        {
            Name = "LayoutGrid",
            ClipToBounds = false
        };
        NameScope.SetNameScope(layoutGrid, nameScope);
        nameScope.Register("LayoutGrid", layoutGrid);
        // Star widths split the space 1 to 95: at 960 pixels wide the left column gets 10 and the
        // main grid 950.
        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95.0, GridUnitType.Star) });

        var mainGrid = new Grid
        {
            Name = "MainGrid",
            ClipToBounds = false
        };
        layoutGrid.Children.Add(mainGrid);
        nameScope.Register("MainGrid", mainGrid);
        // The main grid sits in the wider right-hand column.
        Grid.SetColumn(mainGrid, 1);

        // A row definition has no data context of its own: it reads the grid's.
        var row0 = new RowDefinition();
        row0.Bind(RowDefinition.HeightProperty, new ReflectionBinding { Path = "DataContext.Row0Height", Source = mainGrid });
        mainGrid.RowDefinitions.Add(row0);

        var row1 = new RowDefinition();
        row1.Bind(RowDefinition.HeightProperty, new ReflectionBinding { Path = "DataContext.Row1Height", Source = mainGrid });
        mainGrid.RowDefinitions.Add(row1);

        var image = new Path
        {
            Name = "Image",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        mainGrid.Children.Add(image);
        nameScope.Register("Image", image);
        // Row and span come from the data context, which decides which rows the bars fill.
        image.Bind(Grid.RowProperty, new ReflectionBinding { Path = "ImageRow" });
        image.Bind(Grid.RowSpanProperty, new ReflectionBinding { Path = "ImageRowSpan" });
        image.Bind(Path.DataProperty, new ReflectionBinding { Path = "Geometry" });
        // Paths starting with Parent read from the object the data context's Parent property
        // returns, so colour, fonts and text come from there, while geometry and rows come from
        // the data context itself.
        image.Bind(Shape.FillProperty, new ReflectionBinding { Path = "Parent.DisplayForeground" });
        // Aliased edges stop the bar edges being blended, and Fill stretches the geometry to the
        // whole cell whatever its aspect ratio.
        RenderOptions.SetEdgeMode(image, EdgeMode.Aliased);
        image.Stretch = Stretch.Fill;
        image.UseLayoutRounding = false;

        var textBlock = new TextBlock
        {
            Name = "TextBlock",
            Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
            Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Background = new ImmutableSolidColorBrush(Colors.Transparent)
        };
        mainGrid.Children.Add(textBlock);
        nameScope.Register("TextBlock", textBlock);
        textBlock.Bind(Grid.RowProperty, new ReflectionBinding { Path = "TextRow" });
        textBlock.Bind(TextBlock.FontFamilyProperty, new ReflectionBinding { Path = "Parent.FontFamily" });
        textBlock.Bind(TextBlock.FontStyleProperty, new ReflectionBinding { Path = "Parent.FontStyle" });
        textBlock.Bind(TextBlock.FontWeightProperty, new ReflectionBinding { Path = "Parent.FontWeight" });
        textBlock.Bind(TextBlock.ForegroundProperty, new ReflectionBinding { Path = "Parent.DisplayForeground" });
        textBlock.Bind(Visual.IsVisibleProperty, new ReflectionBinding { Path = "ShowText" });
        textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding { Path = "Parent.Text" });
        textBlock.Bind(TextBlock.TextAlignmentProperty, new ReflectionBinding { Path = "Parent.TextAlignment" });
        textBlock.Bind(TextBlock.TextDecorationsProperty, new ReflectionBinding { Path = "Parent.TextDecorations" });

        // The converter gets the three values in the order they are added below: font size,
        // display scale, then layout scale.
        var fontSizeBinding = new MultiBinding
        {
            Converter = this.FindResource("DisplayFontSizeConverter") as IMultiValueConverter
        };
        fontSizeBinding.Bindings.Add(new ReflectionBinding { Path = "Parent.FontSize" });
        fontSizeBinding.Bindings.Add(new ReflectionBinding { Path = "Parent.OwnerDocument.FontSizeDisplayScale" });
        fontSizeBinding.Bindings.Add(new ReflectionBinding { Path = "Parent.OwnerDocument.LayoutScale" });
        textBlock.Bind(TextBlock.FontSizeProperty, fontSizeBinding);

        return layoutGrid;
    }
}
