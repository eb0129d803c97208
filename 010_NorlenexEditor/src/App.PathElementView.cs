/*
 * Assembles, in code, the visual for a path element: a Viewbox holding a grid with two CustomPath
 * shapes that share one Geometry, the element's own outline and a dashed carving outline. Every
 * value comes from bindings against the inherited data context and from App resources looked up
 * when the view is built. Data-trigger behaviors on the Viewbox then adjust the shapes as flags
 * such as IsFill, IsCarvingPath and the document's IsHideCarvingPath change. The helper methods
 * below build those multi-bindings and triggers.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    // Builds the view of a path element: the drawn shape plus its dashed carving outline.
    // clipToSelf keeps the stroke inside the shape's outline; a line with caps is not clipped, as
    // its shaft is an open figure with no area (clipped, only the heads showed).
    internal Control BuildPathElementView(bool clipToSelf = true)
    {
        // The name scope on the Viewbox lets the two shapes registered below be found by name
        // within this view.
        var viewbox = new Viewbox();
        var nameScope = new NameScope();
        NameScope.SetNameScope(viewbox, nameScope);

        var grid = new Grid
        {
            ClipToBounds = false,
        };
        grid.Bind(Panel.BackgroundProperty, new ReflectionBinding("DisplayBackground"));
        viewbox.Child = grid;

        var path = new CustomPath
        {
            Name = "Path",
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsClipToSelf = clipToSelf,
        };
        nameScope.Register("Path", path);
        // ReflectionBinding paths resolve against the data context at runtime, so these property
        // names must exist on the bound element model.
        path.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width"));
        path.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height"));
        path.Bind(CustomPath.DataProperty, new ReflectionBinding("Geometry"));
        path.Bind(Shape.FillProperty, new ReflectionBinding("Fill"));
        path.Bind(Shape.StrokeProperty, new ReflectionBinding("DisplayForeground"));
        path.Bind(Shape.StrokeDashArrayProperty, new ReflectionBinding("StrokeDashArray"));

        // A one-input multi-binding hands StrokeThickness to the layout scale converter; the
        // resource is looked up with as, so a missing or differently typed resource leaves the
        // converter null.
        var strokeThicknessBinding = new MultiBinding
        {
            Converter = this.FindResource("LayoutScaleConverter") as IMultiValueConverter,
        };
        strokeThicknessBinding.Bindings.Add(new ReflectionBinding("StrokeThickness"));
        path.Bind(CustomPath.DisplayStrokeThicknessProperty, strokeThicknessBinding);
        // Visibility comes from the document's read-only flag combined with IsPrint; the carving
        // outline below uses IsCarve in its place.
        path.Bind(Visual.IsVisibleProperty, CreateConditionBinding("OwnerDocument.IsReadOnly", "IsPrint"));
        grid.Children.Add(path);

        var carvingPath = new CustomPath
        {
            Name = "CarvingPath",
            StrokeDashArray = new AvaloniaList<double> { 4d, 2d },
        };
        nameScope.Register("CarvingPath", carvingPath);
        carvingPath.Bind(CustomPath.DataProperty, new ReflectionBinding("Geometry"));
        // The binding follows the resource, so a later change to CarvingPathStroke is picked up
        // without rebuilding the view.
        carvingPath.Bind(Shape.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
        carvingPath.Bind(Shape.StrokeThicknessProperty, new ReflectionBinding("OwnerDocument.ActualScale")
        {
            Converter = this.FindResource("ReverseDoubleConverter") as IValueConverter,
        });
        carvingPath.Bind(Visual.IsVisibleProperty, CreateConditionBinding("OwnerDocument.IsReadOnly", "IsCarve"));
        grid.Children.Add(carvingPath);

        var behaviors = Interaction.GetBehaviors(viewbox);
        // The IsFill trigger passes null as the new StrokeThickness.
        behaviors.Add(CreateDataTrigger("IsFill", "True", path, "StrokeThickness", null));
        behaviors.Add(CreateDataTrigger("IsCarvingPath", "True", carvingPath, "IsVisible", "True"));
        behaviors.Add(CreateDataTrigger("OwnerDocument.IsHideCarvingPath", "True", carvingPath, "IsVisible", "False"));
        behaviors.Add(CreateHideCarvingStrokeTrigger(path));

        return viewbox;
    }

    /// <summary>
    /// A carving path is only carved: where the document hides carving paths (the printed image
    /// and the print preview), the shape's own outline is not inked either; a fill still is.
    /// </summary>
    internal DataTriggerBehavior CreateHideCarvingStrokeTrigger(Shape path)
    {
        var trigger = new DataTriggerBehavior { Value = "True" };
        // Both flags go through MultiConditionConverter, and the trigger fires when its result
        // equals the string True set on Value.
        trigger.Bind(DataTriggerBehavior.BindingProperty, new MultiBinding
        {
            Converter = this.FindResource("MultiConditionConverter") as IMultiValueConverter,
            Bindings = { new ReflectionBinding("IsCarvingPath"), new ReflectionBinding("OwnerDocument.IsHideCarvingPath") },
        });
        trigger.Actions.Add(new ChangePropertyAction { PropertyName = "Stroke", TargetObject = path, Value = Brushes.Transparent });
        return trigger;
    }

    /// <summary>
    /// Builds a two-path multi-binding fed to the MultiConditionToVisibility resource; both paths
    /// resolve against the data context of the control it is bound on.
    /// </summary>
    private MultiBinding CreateConditionBinding(string firstPath, string secondPath)
    {
        var binding = new MultiBinding
        {
            Converter = this.FindResource("MultiConditionToVisibility") as IMultiValueConverter,
        };
        binding.Bindings.Add(new ReflectionBinding(firstPath));
        binding.Bindings.Add(new ReflectionBinding(secondPath));
        return binding;
    }

    /// <summary>
    /// Builds a trigger that compares the value at bindingPath with value and, on a match, sets
    /// propertyName on target to propertyValue exactly as passed.
    /// </summary>
    private static DataTriggerBehavior CreateDataTrigger(string bindingPath, object value, AvaloniaObject target, string propertyName, object? propertyValue)
    {
        var trigger = new DataTriggerBehavior
        {
            Value = value,
        };
        trigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding(bindingPath));
        trigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = propertyName,
            TargetObject = target,
            Value = propertyValue,
        });
        return trigger;
    }
}
