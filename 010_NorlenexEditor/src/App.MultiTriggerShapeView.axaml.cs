/*
 * Builds the shape view in code rather than XAML. A Viewbox wraps a Grid that holds the main shape
 * path and a hidden, dashed carving path. Both are bound by property name to whatever data context
 * the view receives. Trigger behaviors on the Viewbox then switch visibility and dash style from
 * the element's flags and its OwnerDocument's state. Small static helpers build the reflection
 * bindings, trigger conditions and property-change actions that BuildShapeView wires together.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Class;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;
public partial class App : global::Avalonia.Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// 构建图形视图：图形路径与雕刻路径
    /// </summary>
    private Control BuildShapeView()
    {
        var path = new CustomPath
        {
            Name = "Path",
            IsClipToSelf = true,
            Stretch = Stretch.None
        };
        path.Bind(CustomPath.WidthProperty, CreateBinding("Width"));
        path.Bind(CustomPath.HeightProperty, CreateBinding("Height"));
        path.Bind(CustomPath.DataProperty, CreateBinding("Geometry"));
        path.Bind(CustomPath.FillProperty, CreateBinding("Fill"));
        path.Bind(CustomPath.StrokeProperty, CreateBinding("DisplayForeground"));
        path.Bind(CustomPath.StrokeDashArrayProperty, CreateBinding("StrokeDashArray"));
        // The stroke thickness passes through a one-input MultiBinding so that the
        // LayoutScaleConverter resource can transform it; if that resource is missing or is not an
        // IMultiValueConverter, the as-cast leaves Converter null.
        var thicknessBinding = new MultiBinding
        {
            Converter = this.FindResource("LayoutScaleConverter") as IMultiValueConverter
        };
        thicknessBinding.Bindings.Add(CreateBinding("StrokeThickness"));
        path.Bind(CustomPath.DisplayStrokeThicknessProperty, thicknessBinding);

        // Shares the shape's Geometry but starts hidden and draws dashed (4 on, 2 off); only the
        // triggers below make it visible.
        var carvingPath = new CustomPath
        {
            Name = "CarvingPath",
            IsVisible = false,
            Stretch = Stretch.None,
            StrokeDashArray = new AvaloniaList<double> { 4d, 2d }
        };
        carvingPath.Bind(CustomPath.DataProperty, CreateBinding("Geometry"));
        carvingPath.Bind(CustomPath.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
        // Thickness comes from OwnerDocument.ActualScale through the ReverseDoubleConverter
        // resource rather than from the element's own StrokeThickness.
        var scaleBinding = CreateBinding("OwnerDocument.ActualScale");
        scaleBinding.Converter = this.FindResource("ReverseDoubleConverter") as IValueConverter;
        carvingPath.Bind(CustomPath.StrokeThicknessProperty, scaleBinding);

        var grid = new Grid { ClipToBounds = false };
        grid.Bind(Grid.WidthProperty, CreateBinding("Width"));
        grid.Bind(Grid.HeightProperty, CreateBinding("Height"));
        grid.Bind(Grid.BackgroundProperty, CreateBinding("DisplayBackground"));
        grid.Children.Add(path);
        grid.Children.Add(carvingPath);

        var viewbox = new Viewbox { Child = grid };
        var behaviors = Interaction.GetBehaviors(viewbox);

        // Both conditions must hold at once: a carved element shows its carving outline unless the
        // document hides carving paths.
        behaviors.Add(new MultiDataTriggerBehavior
        {
            Conditions =
            {
                CreateCondition("IsCarve", "True"),
                CreateCondition("OwnerDocument.IsHideCarvingPath", "False")
            },
            Actions = { CreateChange(carvingPath, "IsVisible", "True") }
        });

        // Elements that are themselves carving paths also show the outline, but only while the
        // document is editable.
        behaviors.Add(new MultiDataTriggerBehavior
        {
            Conditions =
            {
                CreateCondition("IsCarvingPath", "True"),
                CreateCondition("OwnerDocument.IsReadOnly", "False")
            },
            Actions = { CreateChange(carvingPath, "IsVisible", "True") }
        });

        // In a read-only document the main path is hidden unless the element is marked for
        // printing.
        behaviors.Add(new MultiDataTriggerBehavior
        {
            Conditions =
            {
                CreateCondition("IsPrint", "False"),
                CreateCondition("OwnerDocument.IsReadOnly", "True")
            },
            Actions = { CreateChange(path, "IsVisible", "False") }
        });

        // A filled shape clears its dash array, so its outline draws solid instead of dashed.
        var fillTrigger = new DataTriggerBehavior
        {
            Value = "True",
            Actions = { CreateChange(path, "StrokeDashArray", null) }
        };
        fillTrigger.Bind(DataTriggerBehavior.BindingProperty, CreateBinding("IsFill"));
        behaviors.Add(fillTrigger);

        // Hiding carving paths at document level also hides the main path, whatever the element's
        // other flags.
        var hideCarvingTrigger = new DataTriggerBehavior
        {
            Value = "True",
            Actions = { CreateChange(path, "IsVisible", "False") }
        };
        hideCarvingTrigger.Bind(DataTriggerBehavior.BindingProperty, CreateBinding("OwnerDocument.IsHideCarvingPath"));
        behaviors.Add(hideCarvingTrigger);

        return viewbox;
    }

    /// <summary>
    /// Paths are resolved by reflection against the data context at runtime, so names here must
    /// match the view model's property names exactly.
    /// </summary>
    private static ReflectionBinding CreateBinding(string path)
    {
        return new ReflectionBinding { Path = path };
    }

    /// <summary>
    /// Builds one clause of a MultiDataTriggerBehavior; the value is compared with the bound value,
    /// so "True" and "False" are passed as strings.
    /// </summary>
    private static Avalonia.Xaml.Interactivity.Condition CreateCondition(string path, object value)
    {
        return new Avalonia.Xaml.Interactivity.Condition
        {
            Binding = CreateBinding(path),
            Value = value
        };
    }

    /// <summary>
    /// A null value is allowed, so an action can clear a property, as the fill trigger does with
    /// StrokeDashArray.
    /// </summary>
    private static ChangePropertyAction CreateChange(object target, string propertyName, object? value)
    {
        return new ChangePropertyAction
        {
            TargetObject = target,
            PropertyName = propertyName,
            Value = value
        };
    }
}
