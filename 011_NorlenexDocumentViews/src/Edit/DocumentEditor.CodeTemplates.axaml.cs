/*
 * Builds parts of the document editor's visuals in code rather than markup. It defines a shared
 * control template that draws only a bordered box, and it registers converter instances under
 * string keys. It also has two factories for the content grid: one shows a detail item with an
 * invalid-value tip, the other a filled geometry. Both grids get the same visibility multi-binding
 * over the owner document's read-only state and the print flag. FindResource searches this control
 * and its ancestors, so the dictionary passed to AddConverterResources must be among them before
 * either factory runs.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Norlenex.Document.Views.Converters;
using ReflectionBinding = Avalonia.Data.Binding;
using Avalonia;

namespace Norlenex.Document.Views.Edit;

public partial class DocumentEditor : UserControl
{
    /// <summary>
    /// Both template arguments are ignored; the returned Border copies the templated control's
    /// background, border brush and border thickness through TemplateBinding.
    /// </summary>
    private static readonly FuncControlTemplate BorderTemplate = new((_, _) =>
    {
        var border = new Border();
        border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        return border;
    });

    private static bool IsContextMenuOpen(Control control)
    {
        // A control with no context menu counts as closed.
        return control.ContextMenu?.IsOpen ?? false;
    }

    private static void AddConverterResources(IResourceDictionary resources)
    {
        // These keys are the exact strings the factory methods below pass to FindResource.
        resources["ReverseDoubleConverter"] = new ReverseDoubleConverter();
        resources["BooleansToVisibility"] = new BooleansToVisbilityMultiConverter();
        resources["LayoutScaleConverter"] = new LayoutScaleConverter();
        resources["MultiConditionToVisibility"] = new MultiConditionVisibilityConverter();
        resources["DisplayFontSizeConverter"] = new DisplayFontSizeConverter();
    }

    /// <summary>
    /// The path is a plain string resolved against the data context at runtime, so a misspelt
    /// property only fails when the binding is evaluated.
    /// </summary>
    private static ReflectionBinding CreateBinding(string path)
    {
        return new ReflectionBinding { Path = path };
    }

    /// <summary>
    /// The converter receives the values in the order they are added: read-only state first, then
    /// the print flag.
    /// </summary>
    private MultiBinding CreateVisibilityBinding()
    {
        var binding = new MultiBinding
        {
            Converter = this.FindResource("MultiConditionToVisibility") as IMultiValueConverter
        };
        binding.Bindings.Add(CreateBinding("OwnerDocument.IsReadOnly"));
        binding.Bindings.Add(CreateBinding("IsPrint"));
        return binding;
    }

    private Control CreateDetailContent()
    {
        var grid = new Grid();
        grid.Bind(Panel.BackgroundProperty, CreateBinding("DisplayBackground"));
        grid.Bind(Visual.IsVisibleProperty, CreateVisibilityBinding());

        var content = new ContentControl();
        content.Bind(ContentControl.ContentProperty, CreateBinding("Detail"));
        grid.Children.Add(content);

        var invalidTip = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Brushes.Red
        };
        // The "!" prefix negates IsValid, so the tip is visible only when the value is invalid.
        invalidTip.Bind(Visual.IsVisibleProperty, CreateBinding("!IsValid"));
        // The text follows the resource, so it updates whenever that resource's value changes.
        invalidTip.Bind(TextBlock.TextProperty, invalidTip.GetResourceObservable("BarCode.InvalidValueTip"));

        var fontSize = new MultiBinding
        {
            Converter = this.FindResource("DisplayFontSizeConverter") as IMultiValueConverter
        };
        // The converter receives the font size, the display scale and the layout scale, in that
        // order.
        fontSize.Bindings.Add(CreateBinding("FontSize"));
        fontSize.Bindings.Add(CreateBinding("OwnerDocument.FontSizeDisplayScale"));
        fontSize.Bindings.Add(CreateBinding("OwnerDocument.LayoutScale"));
        invalidTip.Bind(TextBlock.FontSizeProperty, fontSize);
        grid.Children.Add(invalidTip);

        return grid;
    }

    private Control CreateGeometryContent()
    {
        var grid = new Grid();
        grid.Bind(Panel.BackgroundProperty, CreateBinding("DisplayBackground"));
        grid.Bind(Visual.IsVisibleProperty, CreateVisibilityBinding());

        var path = new Avalonia.Controls.Shapes.Path
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        path.Bind(Avalonia.Controls.Shapes.Path.DataProperty, CreateBinding("Geometry"));
        path.Bind(Avalonia.Controls.Shapes.Shape.FillProperty, CreateBinding("DisplayForeground"));
        // Fill stretches the geometry to the grid's full size without keeping its aspect ratio.
        path.Stretch = Stretch.Fill;
        grid.Children.Add(path);

        return grid;
    }
}
