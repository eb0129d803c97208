/*
 * Builds, in code, the visual trees that display a detail, a barcode and an image element, each
 * bound to properties of the element's data context. A caller passes an INameScope, and named
 * controls are registered into it so they can be found by name afterwards. All three trees bind
 * their outer visibility to the document's IsReadOnly flag and the element's IsPrint flag,
 * combined by the MultiConditionToVisibility converter. Converters and data templates are read
 * from the application's resources when a tree is built, so those resources must already be loaded
 * by then.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace norlenex.Editor;

public partial class App : Application
{
    /// <summary>
    /// Each factory returns a fresh tree on every call, so every element gets its own controls.
    /// </summary>
    private static class ElementTemplates
    {
        /// <summary>
        /// The content panel shows the element's Detail, and an error tip is layered over it while
        /// IsValid is false.
        /// </summary>
        public static Control BuildDetailElement(INameScope nameScope) =>
            new Grid
            {
                Name = "LayoutGrid",
                [!Panel.BackgroundProperty] = new Binding("DisplayBackground"),
                [!Visual.IsVisibleProperty] = new MultiBinding
                {
                    Converter = (IMultiValueConverter)Application.Current!.Resources["MultiConditionToVisibility"]!,
                    Bindings = { new Binding("OwnerDocument.IsReadOnly"), new Binding("IsPrint") }
                },
                Children =
                {
                    new ContentControl
                    {
                        // Registered in the scope under this name so the panel can be looked up
                        // from the returned grid's scope.
                        Name = "ContentPanel",
                        [!ContentControl.ContentProperty] = new Binding("Detail")
                    }.RegisterInNameScope(nameScope),
                    new TextBlock
                    {
                        Name = "ErrorTip",
                        [Grid.RowSpanProperty] = 2,
                        [Grid.ColumnSpanProperty] = 2,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Foreground = new ImmutableSolidColorBrush(Colors.Red),
                        [!Visual.IsVisibleProperty] = new Binding("!IsValid"),
                        [!TextBlock.TextProperty] = new DynamicResourceExtension("BarCode.InvalidValueTip"),
                        [!TextBlock.FontSizeProperty] = new MultiBinding
                        {
                            Converter = (IMultiValueConverter)Application.Current!.Resources["DisplayFontSizeConverter"]!,
                            Bindings =
                            {
                                new Binding("FontSize"),
                                new Binding("OwnerDocument.FontSizeDisplayScale"),
                                new Binding("OwnerDocument.LayoutScale")
                            }
                        },
                    }.RegisterInNameScope(nameScope)
                }
            }.RegisterInNameScope(nameScope);

        /// <summary>
        /// Draws the barcode as a single vector path whose shape comes from the element's Geometry
        /// and whose fill comes from DisplayForeground.
        /// </summary>
        public static Control BuildBarCodeElement(INameScope nameScope) =>
            new Grid
            {
                Name = "LayoutGrid",
                [!Panel.BackgroundProperty] = new Binding("DisplayBackground"),
                [!Visual.IsVisibleProperty] = new MultiBinding
                {
                    Converter = (IMultiValueConverter)Application.Current!.Resources["MultiConditionToVisibility"]!,
                    Bindings = { new Binding("OwnerDocument.IsReadOnly"), new Binding("IsPrint") }
                },
                Children =
                {
                    new Path
                    {
                        // Stretch.Fill scales the geometry to fill the space the grid gives the
                        // path.
                        Name = "image",
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                        [!Path.DataProperty] = new Binding("Geometry"),
                        [!Shape.FillProperty] = new Binding("DisplayForeground"),
                        Stretch = Stretch.Fill,
                    }.RegisterInNameScope(nameScope)
                }
            }.RegisterInNameScope(nameScope);

        /// <summary>
        /// Only this tree leaves its panel and content controls unnamed and out of the name scope.
        /// The two content controls take opposite visibility from IsSvg, so exactly one of them
        /// shows the image.
        /// </summary>
        public static Control BuildImageElement(INameScope nameScope) =>
            new Panel
            {
                [!Visual.IsVisibleProperty] = new MultiBinding
                {
                    Converter = (IMultiValueConverter)Application.Current!.Resources["MultiConditionToVisibility"]!,
                    Bindings = { new Binding("OwnerDocument.IsReadOnly"), new Binding("IsPrint") }
                },
                Children =
                {
                    new ContentControl
                    {
                        // A Binding with no path hands the whole element to the template as
                        // content, and the "!" in the next binding negates IsSvg.
                        [!ContentControl.ContentProperty] = new Binding(),
                        [!Visual.IsVisibleProperty] = new Binding("!IsSvg"),
                        ContentTemplate = (IDataTemplate)Application.Current!.Resources["DefaultImageTemplate"]!
                    },
                    new ContentControl
                    {
                        [!ContentControl.ContentProperty] = new Binding(),
                        [!Visual.IsVisibleProperty] = new Binding("IsSvg"),
                        ContentTemplate = (IDataTemplate)Application.Current!.Resources["SvgImageTemplate"]!
                    }
                }
            };
    }
}
