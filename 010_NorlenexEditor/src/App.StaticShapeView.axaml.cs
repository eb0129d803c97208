/*
 * Builds a standalone shape view in code rather than XAML: a Viewbox that scales a grid holding
 * two CustomPath layers, a main shape and a dashed carving outline. Every visual property comes
 * from reflection bindings against whatever data context the returned control receives, so that
 * object must expose members such as Geometry, Fill and OwnerDocument. Converters are looked up by
 * key through the running Application, and data-trigger behaviors attached to the Viewbox adjust
 * the paths when flags on the data context change.
 */
using System;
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
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MsBox.Avalonia;
using Norlenex.App.View;
using Norlenex.App.ViewModels;
using Norlenex.Document.Views.Controls;
using norlenex.print;
using norlenex.util;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// The name scope is attached to the Viewbox, so the two registered names ("Path" and
    /// "CarvingPath") can be resolved from that root. The caller assigns the data context that all
    /// bindings read.
    /// </summary>
    internal static Control BuildShapeView()
    {
        var viewbox = new Viewbox();
        var nameScope = new NameScope();
        NameScope.SetNameScope(viewbox, nameScope);

        // With clipping off, path strokes that reach past the bound Width and Height are still
        // drawn.
        var grid = new Grid { ClipToBounds = false };
        grid.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width"));
        grid.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height"));
        grid.Bind(Panel.BackgroundProperty, new ReflectionBinding("DisplayBackground"));
        viewbox.Child = grid;

        var shapePath = new CustomPath
        {
            Name = "Path",
            IsClipToSelf = true,
            Stretch = Stretch.None
        };
        nameScope.Register("Path", shapePath);
        shapePath.Bind(CustomPath.DataProperty, new ReflectionBinding("Geometry"));
        shapePath.Bind(Shape.FillProperty, new ReflectionBinding("Fill"));
        shapePath.Bind(Shape.StrokeProperty, new ReflectionBinding("DisplayForeground"));
        shapePath.Bind(Shape.StrokeDashArrayProperty, new ReflectionBinding("StrokeDashArray"));
        // The shape's displayed stroke width comes from StrokeThickness passed through the
        // LayoutScaleConverter resource, set on a custom property rather than
        // Shape.StrokeThickness.
        shapePath.Bind(CustomPath.DisplayStrokeThicknessProperty, new MultiBinding
        {
            Converter = FindAppResource("LayoutScaleConverter") as IMultiValueConverter,
            Bindings = { new ReflectionBinding("StrokeThickness") }
        });
        // Visibility combines the document's read-only flag with IsPrint through the
        // MultiConditionToVisibility converter.
        shapePath.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = FindAppResource("MultiConditionToVisibility") as IMultiValueConverter,
            Bindings =
            {
                new ReflectionBinding("OwnerDocument.IsReadOnly"),
                new ReflectionBinding("IsPrint")
            }
        });
        grid.Children.Add(shapePath);

        // The fixed dash pattern of 4 on, 2 off marks this layer as the carving outline. Its
        // colour comes from the CarvingPathStroke resource, looked up from the path itself.
        var carvingPath = new CustomPath
        {
            Name = "CarvingPath",
            Stretch = Stretch.None,
            StrokeDashArray = new AvaloniaList<double> { 4d, 2d }
        };
        nameScope.Register("CarvingPath", carvingPath);
        carvingPath.Bind(CustomPath.DataProperty, new ReflectionBinding("Geometry"));
        carvingPath.Bind(Shape.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
        // Thickness follows the document's ActualScale through ReverseDoubleConverter rather than
        // the shape's own StrokeThickness.
        carvingPath.Bind(Shape.StrokeThicknessProperty, new ReflectionBinding("OwnerDocument.ActualScale")
        {
            Converter = FindAppResource("ReverseDoubleConverter") as IValueConverter
        });
        carvingPath.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = FindAppResource("MultiConditionToVisibility") as IMultiValueConverter,
            Bindings =
            {
                new ReflectionBinding("OwnerDocument.IsReadOnly"),
                new ReflectionBinding("IsCarve")
            }
        });
        grid.Children.Add(carvingPath);

        var behaviors = Interaction.GetBehaviors(viewbox);
        // When IsFill is True, the trigger clears the shape path's StrokeThickness.
        behaviors.Add(CreateDataTrigger("IsFill", "True", new ChangePropertyAction
        {
            PropertyName = "StrokeThickness",
            TargetObject = shapePath,
            Value = null
        }));
        // Both of these triggers write IsVisible on the carving path, which is also driven by the
        // multibinding above.
        behaviors.Add(CreateDataTrigger("IsCarvingPath", "True", new ChangePropertyAction
        {
            PropertyName = "IsVisible",
            TargetObject = carvingPath,
            Value = "True"
        }));
        behaviors.Add(CreateDataTrigger("OwnerDocument.IsHideCarvingPath", "True", new ChangePropertyAction
        {
            PropertyName = "IsVisible",
            TargetObject = carvingPath,
            Value = "False"
        }));

        return viewbox;
    }

    /// <summary>
    /// Creates a behavior that runs the given action when the value at bindingPath on the data
    /// context matches value.
    /// </summary>
    private static DataTriggerBehavior CreateDataTrigger(string bindingPath, object value, ChangePropertyAction action)
    {
        var trigger = new DataTriggerBehavior { Value = value };
        trigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding(bindingPath));
        trigger.Actions.Add(action);
        return trigger;
    }

    /// <summary>
    /// Returns null when no Application is running or the key is not found. The "as" casts at the
    /// call sites then yield a null converter.
    /// </summary>
    private static object? FindAppResource(string key)
    {
        return Current?.FindResource(key);
    }
}
