/*
 * Builds in code the visual tree for a two-dimensional code element: a grid whose background and
 * visibility follow the data context, holding a path that draws the bound geometry in the
 * foreground brush. Each call returns a new tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using System;

namespace Norlenex.Document.Views.Edit
{
    public partial class DocumentElementEditContainer : DocumentElementEditContainerBase
    {
        private partial class TwoDimensionalCodeTemplate
        {
            public static object BuildTwoDimensionalCodeTemplate(IServiceProvider serviceProvider)
            {
                NameScope nameScope = new NameScope();

                Grid layoutGrid = new Grid();
                // The scope sits on the grid, so the names registered below resolve within this
                // tree.
                NameScope.SetNameScope(layoutGrid, nameScope);
                layoutGrid.Name = "LayoutGrid";
                nameScope.Register("LayoutGrid", layoutGrid);
                layoutGrid.Bind(Panel.BackgroundProperty, new ReflectionBinding("DisplayBackground"));

                MultiBinding visibilityBinding = new MultiBinding();
                // The converter is resolved through the given service provider, so its resource
                // key must be reachable from that context.
                visibilityBinding.Converter = (IMultiValueConverter)new StaticResourceExtension("MultiConditionToVisibility").ProvideValue(serviceProvider);
                // The converter receives these two values in this order and decides the grid's
                // visibility.
                visibilityBinding.Bindings.Add(new ReflectionBinding("OwnerDocument.IsReadOnly"));
                visibilityBinding.Bindings.Add(new ReflectionBinding("IsPrint"));
                layoutGrid.Bind(Visual.IsVisibleProperty, visibilityBinding);

                Path image = new Path();
                layoutGrid.Children.Add(image);
                image.Name = "image";
                nameScope.Register("image", image);
                image.HorizontalAlignment = HorizontalAlignment.Left;
                image.VerticalAlignment = VerticalAlignment.Top;
                // Reflection bindings look these names up on the data context at runtime, so
                // renaming them there breaks the drawing without a compile error.
                image.Bind(Path.DataProperty, new ReflectionBinding("Geometry"));
                image.Bind(Shape.FillProperty, new ReflectionBinding("DisplayForeground"));
                image.Stretch = Stretch.Fill;

                return layoutGrid;
            }
        }
    }
}
