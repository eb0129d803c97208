/*
 * Builds the visual tree for one shape item in code: a Viewbox scales a Grid holding two
 * CustomPath controls that draw the same Geometry, one as the filled and stroked outline and one
 * as a dashed carving guide. Every binding is a reflection path on the inherited DataContext, so
 * the bindings resolve only under a context exposing Width, Height, Geometry, OwnerDocument and
 * the other named members. Converters are looked up from App resources when the view is built.
 * Three data triggers on the viewbox then change stroke thickness and carving-path visibility when
 * their bound values equal True.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Norlenex.Document.Views.Controls;
using norlenex.print.utils;
using norlenex.util;
using norlenex.webApi.proxy;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

[ExcludeFromCodeCoverage]
public partial class App : Application
{
    private Control BuildShapeView()
    {
        var viewbox = new Viewbox();
        var nameScope = new NameScope();
        // A scope on the viewbox lets name lookups for "Path" and "CarvingPath" resolve inside
        // this generated tree.
        NameScope.SetNameScope(viewbox, nameScope);

        // Grid and path bind the same Width and Height, so the path fills the grid that the
        // viewbox scales. Turning clipping off here and on the path lets geometry outside those
        // bounds still draw.
        var grid = new Grid { ClipToBounds = false };
        grid.Bind(Layoutable.WidthProperty, new ReflectionBinding { Path = "Width" });
        grid.Bind(Layoutable.HeightProperty, new ReflectionBinding { Path = "Height" });
        grid.Bind(Panel.BackgroundProperty, new ReflectionBinding { Path = "DisplayBackground" });
        viewbox.Child = grid;

        var path = new CustomPath { Name = "Path", IsClipToSelf = false };
        nameScope.Register("Path", path);
        path.Bind(Layoutable.WidthProperty, new ReflectionBinding { Path = "Width" });
        path.Bind(Layoutable.HeightProperty, new ReflectionBinding { Path = "Height" });
        path.Bind(CustomPath.DataProperty, new ReflectionBinding { Path = "Geometry" });
        path.Bind(Shape.FillProperty, new ReflectionBinding { Path = "Fill" });
        path.Bind(Shape.StrokeProperty, new ReflectionBinding { Path = "DisplayForeground" });
        path.Bind(Shape.StrokeDashArrayProperty, new ReflectionBinding { Path = "StrokeDashArray" });
        // The single stroke thickness value goes through the LayoutScaleConverter resource as a
        // one-element multi binding.
        path.Bind(Shape.StrokeThicknessProperty, new MultiBinding
        {
            Converter = this.FindResource("LayoutScaleConverter") as IMultiValueConverter,
            Bindings = { new ReflectionBinding { Path = "StrokeThickness" } }
        });
        // Visibility combines the document's read-only flag with the item's IsPrint value through
        // the MultiConditionToVisibility resource.
        path.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = this.FindResource("MultiConditionToVisibility") as IMultiValueConverter,
            Bindings =
            {
                new ReflectionBinding { Path = "OwnerDocument.IsReadOnly" },
                new ReflectionBinding { Path = "IsPrint" }
            }
        });
        grid.Children.Add(path);

        var carvingPath = new CustomPath { Name = "CarvingPath" };
        nameScope.Register("CarvingPath", carvingPath);
        carvingPath.Bind(CustomPath.DataProperty, new ReflectionBinding { Path = "Geometry" });
        // The stroke brush follows the CarvingPathStroke resource through an observable, so it
        // updates when that resource changes.
        carvingPath.Bind(Shape.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
        // Avalonia dash values are multiples of stroke thickness, so this draws a dash 4
        // thicknesses long, then a gap of 2.
        carvingPath.StrokeDashArray = new AvaloniaList<double> { 4d, 2d };
        // Thickness is derived from the owning document's ActualScale and not from the shape's
        // StrokeThickness.
        carvingPath.Bind(Shape.StrokeThicknessProperty, new ReflectionBinding
        {
            Path = "OwnerDocument.ActualScale",
            Converter = this.FindResource("ReverseDoubleConverter") as IValueConverter
        });
        carvingPath.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = this.FindResource("MultiConditionToVisibility") as IMultiValueConverter,
            Bindings =
            {
                new ReflectionBinding { Path = "OwnerDocument.IsReadOnly" },
                new ReflectionBinding { Path = "IsCarve" }
            }
        });
        grid.Children.Add(carvingPath);

        var behaviors = Interaction.GetBehaviors(viewbox);
        // When IsFill equals True, the outline path's StrokeThickness is set to the null value
        // passed here.
        behaviors.Add(CreateDataTrigger("IsFill", "True", "StrokeThickness", path, null));
        // These two triggers target the same IsVisible property, so the one that fires last
        // decides what is shown.
        behaviors.Add(CreateDataTrigger("IsCarvingPath", "True", "IsVisible", carvingPath, "True"));
        behaviors.Add(CreateDataTrigger("OwnerDocument.IsHideCarvingPath", "True", "IsVisible", carvingPath, "False"));

        return viewbox;
    }

    /// <summary>
    /// Binds the trigger to bindingPath on the data context. When that value equals value, the
    /// action sets propertyName on the fixed target object to newValue.
    /// </summary>
    private static DataTriggerBehavior CreateDataTrigger(string bindingPath, object value, string propertyName, AvaloniaObject target, object newValue)
    {
        var trigger = new DataTriggerBehavior { Value = value };
        trigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding { Path = bindingPath });
        trigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = propertyName,
            TargetObject = target,
            Value = newValue
        });
        return trigger;
    }
}
