/*
 * Builds in code the view for a geometry item: a Viewbox scales a Grid that is sized to the item's
 * Width and Height. The Grid holds a CustomPath that draws the shape and a dashed Path that draws
 * the carving outline. All values are bound by name against the item that is the DataContext, and
 * several go through converter resources. Data triggers attached to the Viewbox then adjust the
 * stroke thickness and the visibility of the carving outline.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;
using ShapePath = Avalonia.Controls.Shapes.Path;

namespace norlenex.Editor;

public partial class App : Application
{
    /// <summary>
    /// Builds the view of a geometry item: the shape itself and its dashed carving outline.
    /// </summary>
    private Control BuildGeometryItemView()
    {
        // Each call makes its own scope, so the names "Path" and "CarvingPath" are registered only
        // once per built view.
        var nameScope = new NameScope();

        var viewbox = new Viewbox();
        NameScope.SetNameScope(viewbox, nameScope);

        var grid = new Grid();
        // The Viewbox scales this item-sized grid to whatever space it is given.
        grid.Bind(Grid.WidthProperty, new ReflectionBinding("Width"));
        grid.Bind(Grid.HeightProperty, new ReflectionBinding("Height"));
        grid.Bind(Grid.BackgroundProperty, new ReflectionBinding("DisplayBackground"));
        // With clipping off, strokes that reach past the grid's edge stay visible.
        grid.ClipToBounds = false;
        viewbox.Child = grid;

        var path = new CustomPath
        {
            Name = "Path",
            IsClipToSelf = true
        };
        nameScope.Register("Path", path);
        path.Bind(CustomPath.DataProperty, new ReflectionBinding("Geometry"));
        path.Bind(Shape.FillProperty, new ReflectionBinding("Fill"));
        path.Bind(Shape.StrokeProperty, new ReflectionBinding("DisplayForeground"));
        path.Bind(Shape.StrokeDashArrayProperty, new ReflectionBinding("StrokeDashArray"));
        // The drawn thickness comes from StrokeThickness after it passes through the
        // LayoutScaleConverter resource.
        path.Bind(CustomPath.DisplayStrokeThicknessProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("LayoutScaleConverter")!,
            Bindings =
            {
                new ReflectionBinding("StrokeThickness")
            }
        });
        // Visibility depends on both the document's read-only flag and IsPrint, combined by the
        // converter.
        path.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("MultiConditionToVisibility")!,
            Bindings =
            {
                new ReflectionBinding("OwnerDocument.IsReadOnly"),
                new ReflectionBinding("IsPrint")
            }
        });
        grid.Children.Add(path);

        // Dash lengths scale with stroke thickness: each dash is 4 thicknesses long and each gap
        // is 2.
        var carvingPath = new ShapePath
        {
            Name = "CarvingPath",
            StrokeDashArray = new AvaloniaList<double> { 4d, 2d }
        };
        nameScope.Register("CarvingPath", carvingPath);
        carvingPath.Bind(ShapePath.WidthProperty, new ReflectionBinding("Width"));
        carvingPath.Bind(ShapePath.HeightProperty, new ReflectionBinding("Height"));
        carvingPath.Bind(ShapePath.DataProperty, new ReflectionBinding("Geometry"));
        // A resource observable lets the stroke follow later changes to the CarvingPathStroke
        // resource.
        carvingPath.Bind(Shape.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
        // The outline thickness is derived from the document's ActualScale through
        // ReverseDoubleConverter.
        carvingPath.Bind(Shape.StrokeThicknessProperty, new ReflectionBinding("OwnerDocument.ActualScale")
        {
            Converter = (IValueConverter)this.FindResource("ReverseDoubleConverter")!
        });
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

        // The behaviors sit on the Viewbox, so their bindings resolve against the same item as the
        // shapes.
        var behaviors = Interaction.GetBehaviors(viewbox);

        // When the bound IsFill value matches "True", the action sets the path's StrokeThickness
        // to null.
        var fillTrigger = new DataTriggerBehavior { Value = "True" };
        fillTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("IsFill"));
        fillTrigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = "StrokeThickness",
            TargetObject = path,
            Value = null
        });
        behaviors.Add(fillTrigger);

        // This trigger and the next both write IsVisible on the carving path, on top of the
        // visibility binding above. The hide trigger can therefore set it to False after this one
        // sets it to True.
        var carvingTrigger = new DataTriggerBehavior { Value = "True" };
        carvingTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("IsCarvingPath"));
        carvingTrigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = "IsVisible",
            TargetObject = carvingPath,
            Value = "True"
        });
        behaviors.Add(carvingTrigger);

        var hideCarvingTrigger = new DataTriggerBehavior { Value = "True" };
        hideCarvingTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("OwnerDocument.IsHideCarvingPath"));
        hideCarvingTrigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = "IsVisible",
            TargetObject = carvingPath,
            Value = "False"
        });
        behaviors.Add(hideCarvingTrigger);

        // The Viewbox is the root control of the view, and it carries the name scope and the
        // behaviors.
        return viewbox;
    }
}
