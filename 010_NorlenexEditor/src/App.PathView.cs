/*
 * Builds one scalable shape view: a Viewbox holds a Grid with a solid path and a dashed carving
 * outline, both drawn from the DataContext's Geometry. Values come in through reflection bindings,
 * so the DataContext needs Width, Height, Geometry, Fill, StrokeThickness, IsPrint, IsCarve and
 * IsCarvingPath, plus an OwnerDocument with IsReadOnly, ActualScale and IsHideCarvingPath.
 * Converters are looked up once, when the view is built. Two triggers on the Viewbox then write
 * the outline's IsVisible on top of its visibility binding.
 */
using ReflectionBinding = Avalonia.Data.Binding;
namespace norlenex.Editor;

using System;
using System.IO;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.DataGridLocalization;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using Norlenex.Document.Views.Controls;
using Norlenex.Editor.ViewModels;

public partial class App : Application
{
    private Viewbox BuildPathView()
    {
        // The Viewbox scales the whole grid, so both paths below are drawn at document size and
        // resized together.
        var viewbox = new Viewbox();

        // Only Background is bound here, so the grid's size comes from the two paths, whose Width
        // and Height are bound.
        var grid = new Grid
        {
            ClipToBounds = false
        };
        grid.Bind(Panel.BackgroundProperty, new ReflectionBinding("DisplayBackground"));

        // Bevel joins are used on the main stroke, while the carving outline below uses round
        // joins.
        var path = new CustomPath
        {
            Name = "Path",
            IsClipToSelf = false,
            StrokeJoin = PenLineJoin.Bevel
        };
        path.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width"));
        path.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height"));
        path.Bind(CustomPath.DataProperty, new ReflectionBinding("Geometry"));
        path.Bind(Shape.FillProperty, new ReflectionBinding("Fill"));
        path.Bind(Shape.StrokeProperty, new ReflectionBinding("DisplayForeground"));
        path.Bind(Shape.StrokeDashArrayProperty, new ReflectionBinding("StrokeDashArray"));
        // Stroke width goes through LayoutScaleConverter into DisplayStrokeThickness rather than
        // straight into StrokeThickness.
        path.Bind(CustomPath.DisplayStrokeThicknessProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("LayoutScaleConverter")!,
            Bindings =
            {
                new ReflectionBinding("StrokeThickness")
            }
        });
        // The converter receives values in binding order: IsReadOnly first, then IsPrint.
        path.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("MultiConditionToVisibility")!,
            Bindings =
            {
                new ReflectionBinding("OwnerDocument.IsReadOnly"),
                new ReflectionBinding("IsPrint")
            }
        });
        // This path is added first, so the carving outline added later draws over it.
        grid.Children.Add(path);

        var carvingPath = new CustomPath
        {
            Name = "CarvingPath",
            StrokeDashArray = new AvaloniaList<double> { 4d, 2d },
            StrokeJoin = PenLineJoin.Round
        };
        // Same size and geometry as the filled path, so the outline sits exactly on it.
        carvingPath.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width"));
        carvingPath.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height"));
        carvingPath.Bind(CustomPath.DataProperty, new ReflectionBinding("Geometry"));
        // The resource observable keeps the stroke following changes to CarvingPathStroke.
        carvingPath.Bind(Shape.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
        // Thickness comes from the document scale, not from the shape's own StrokeThickness.
        carvingPath.Bind(Shape.StrokeThicknessProperty, new ReflectionBinding("OwnerDocument.ActualScale")
        {
            Converter = (IValueConverter)this.FindResource("ReverseDoubleConverter")!
        });
        // This uses the same converter as the main path, but IsCarve takes the place of IsPrint as
        // the second value.
        carvingPath.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("MultiConditionToVisibility")!,
            Bindings =
            {
                new ReflectionBinding("OwnerDocument.IsReadOnly"),
                new ReflectionBinding("IsCarve")
            }
        });
        grid.Children.Add(carvingPath);

        var showCarvingTrigger = new DataTriggerBehavior
        {
            Value = "True"
        };
        // The bound IsCarvingPath is compared with the string "True".
        showCarvingTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("IsCarvingPath"));
        // The action sets IsVisible only when the value matches, and nothing is undone when
        // IsCarvingPath later stops matching.
        showCarvingTrigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = "IsVisible",
            TargetObject = carvingPath,
            Value = "True"
        });
        // These triggers write IsVisible on the cutting outline alongside its visibility binding.
        Interaction.GetBehaviors(viewbox).Add(showCarvingTrigger);

        var hideCarvingTrigger = new DataTriggerBehavior
        {
            Value = "True"
        };
        // Keyed to the document rather than the shape, so one document flag hides the outline on
        // every shape built this way.
        hideCarvingTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("OwnerDocument.IsHideCarvingPath"));
        hideCarvingTrigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = "IsVisible",
            TargetObject = carvingPath,
            Value = "False"
        });
        // Added after the show trigger, so when both conditions are true on attach, hiding runs
        // last and the outline ends hidden.
        Interaction.GetBehaviors(viewbox).Add(hideCarvingTrigger);

        // The grid is attached once both paths are in it, and the returned Viewbox is the root of
        // the view.
        viewbox.Child = grid;
        return viewbox;
    }
}
