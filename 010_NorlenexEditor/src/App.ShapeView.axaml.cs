/*
 * Builds in code the control tree that displays one bound shape: a Viewbox wrapping a Grid sized
 * to the shape's Width and Height, which holds a main CustomPath and a dashed carving outline
 * drawn from the same Geometry. The bindings use relative paths, so they resolve against the
 * DataContext the returned control inherits. Data triggers on the Viewbox switch the stroke
 * thickness and the outline's visibility from flags on that context and its OwnerDocument.
 * AddPropertyTrigger wraps each flag-to-property change as a behavior.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Norlenex.Document.Views.Controls;

namespace norlenex.Editor;

public partial class App : Application
{
    /// <summary>
    /// Converters are looked up in this Application's resources, so those keys must resolve when
    /// this runs.
    /// </summary>
    private Control BuildShapeView()
    {
        var viewbox = new Viewbox();
        // A separate name scope on the Viewbox lets name lookups inside this tree find "Path" and
        // "CarvingPath".
        var nameScope = new NameScope();
        NameScope.SetNameScope(viewbox, nameScope);

        var path = new CustomPath { Name = "Path" };
        nameScope.Register("Path", path);

        var carvingPath = new CustomPath { Name = "CarvingPath" };
        nameScope.Register("CarvingPath", carvingPath);

        // If IsFill is true, the main path's StrokeThickness is set to null. If IsCarvingPath is
        // true, the outline is shown. If the document hides carving paths, the outline is hidden.
        AddPropertyTrigger(viewbox, "IsFill", "StrokeThickness", path, null);
        AddPropertyTrigger(viewbox, "IsCarvingPath", "IsVisible", carvingPath, "True");
        AddPropertyTrigger(viewbox, "OwnerDocument.IsHideCarvingPath", "IsVisible", carvingPath, "False");
        Interaction.GetBehaviors(viewbox).Add(CreateHideCarvingStrokeTrigger(path));

        // Clipping is off so strokes that reach past the shape's Width and Height still draw.
        var grid = new Grid { ClipToBounds = false };
        grid.Bind(Layoutable.WidthProperty, new Binding("Width"));
        grid.Bind(Layoutable.HeightProperty, new Binding("Height"));
        grid.Bind(Panel.BackgroundProperty, new Binding("DisplayBackground"));
        viewbox.Child = grid;

        path.Bind(Layoutable.WidthProperty, new Binding("Width"));
        path.Bind(Layoutable.HeightProperty, new Binding("Height"));
        path.Bind(Visual.ClipProperty, new Binding("Clip"));
        path.Bind(CustomPath.DataProperty, new Binding("Geometry"));
        path.Bind(Shape.FillProperty, new Binding("Fill"));
        path.IsClipToSelf = false;
        path.Bind(Shape.StrokeProperty, new Binding("DisplayForeground"));
        path.Bind(Shape.StrokeDashArrayProperty, new Binding("StrokeDashArray"));
        path.StrokeJoin = PenLineJoin.Miter;
        // The stroke thickness goes through the LayoutScaleConverter resource and is not bound
        // directly.
        path.Bind(Shape.StrokeThicknessProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("LayoutScaleConverter")!,
            Bindings = { new Binding("StrokeThickness") }
        });
        // Visibility joins the document's read-only flag and IsPrint through one multi-value
        // converter.
        path.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("MultiConditionToVisibility")!,
            Bindings =
            {
                new Binding("OwnerDocument.IsReadOnly"),
                new Binding("IsPrint")
            }
        });
        // This path is added first, so the carving outline added after it renders on top.
        grid.Children.Add(path);

        carvingPath.Bind(CustomPath.DataProperty, new Binding("Geometry"));
        carvingPath.Bind(Shape.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
        // Dash values are multiples of the stroke thickness. At thickness 0.5 they give 2-unit
        // dashes with 1-unit gaps.
        carvingPath.StrokeDashArray = new AvaloniaList<double> { 4d, 2d };
        carvingPath.StrokeJoin = PenLineJoin.Round;
        // The thickness follows the document's ActualScale through ReverseDoubleConverter, not the
        // shape's own StrokeThickness.
        carvingPath.Bind(Shape.StrokeThicknessProperty, new Binding("OwnerDocument.ActualScale")
        {
            Converter = (IValueConverter)this.FindResource("ReverseDoubleConverter")!
        });
        carvingPath.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("MultiConditionToVisibility")!,
            Bindings =
            {
                new Binding("OwnerDocument.IsReadOnly"),
                new Binding("IsCarve")
            }
        });
        grid.Children.Add(carvingPath);

        return viewbox;
    }

    /// <summary>
    /// Reads bindingPath from the owner's data context. When that value matches "True", it sets
    /// propertyName on target to value. This method adds no action that undoes the change when the
    /// value changes back.
    /// </summary>
    private static void AddPropertyTrigger(Control owner, string bindingPath, string propertyName, object target, object? value)
    {
        var trigger = new DataTriggerBehavior { Value = "True" };
        trigger.Bind(DataTriggerBehavior.BindingProperty, new Binding(bindingPath));
        trigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = propertyName,
            TargetObject = target,
            Value = value
        });
        Interaction.GetBehaviors(owner).Add(trigger);
    }
}
