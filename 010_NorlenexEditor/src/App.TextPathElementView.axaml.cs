/*
 * Builds in code the view for a text path element: an outer grid hosts a Viewbox that scales an
 * inner grid holding two CustomPath shapes, a dashed outline drawn from PathGeometry and a filled
 * shape drawn from TextGeometry. Every binding is by property path against the inherited
 * DataContext, so sizes, geometry and colours follow the bound element. The outer grid carries a
 * trigger that can blank the outline's stroke. Named parts are registered in the caller's name
 * scope.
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
using Avalonia.Media.Immutable;
using Avalonia.Themes.Fluent;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using System;
using System.IO;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    internal Control BuildTextPathElementView(INameScope nameScope)
    {
        // Each shape's visibility passes OwnerDocument.IsReadOnly and one mode flag (IsCarve or
        // IsPrint) to the MultiConditionConverter resource.
        MultiBinding VisibleWhen(string modePath) => new MultiBinding
        {
            Converter = (IMultiValueConverter?)this.FindResource("MultiConditionConverter"),
            Bindings =
            {
                new ReflectionBinding("OwnerDocument.IsReadOnly"),
                new ReflectionBinding(modePath)
            }
        };

        var layoutGrid = new Grid
        {
            Name = "LayoutGrid",
            ClipToBounds = false
        };
        // Registration lets code holding this name scope look the part up by name. The same
        // applies to "Path" and "TextBlock".
        nameScope.Register("LayoutGrid", layoutGrid);

        var path = new CustomPath
        {
            Name = "Path",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ClipToBounds = false,
            StrokeDashArray = new AvaloniaList<double> { 4d, 2d }
        };
        nameScope.Register("Path", path);
        path.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width"));
        path.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height"));
        path.Bind(Layoutable.VerticalAlignmentProperty, new ReflectionBinding("VerticalAlignment"));
        path.Bind(CustomPath.DataProperty, new ReflectionBinding("PathGeometry"));
        path.Bind(Shape.StrokeProperty, path.GetResourceObservable("CarvingPathStroke"));
        // Stroke thickness is not fixed; it is derived from OwnerDocument.ActualScale through the
        // ReverseDoubleConverter resource.
        path.Bind(Shape.StrokeThicknessProperty, new ReflectionBinding("OwnerDocument.ActualScale")
        {
            Converter = (IValueConverter?)this.FindResource("ReverseDoubleConverter")
        });
        path.Bind(Visual.IsVisibleProperty, VisibleWhen("IsCarve"));

        // The Value is the string "True", which the behavior compares with the bound
        // IsHideCarvingPath value.
        var hidePathTrigger = new DataTriggerBehavior
        {
            ComparisonCondition = ComparisonConditionType.Equal,
            Value = "True"
        };
        hidePathTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("OwnerDocument.IsHideCarvingPath"));
        // TargetObject points the action at the outline rather than at the grid that owns the
        // behavior.
        hidePathTrigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = "Stroke",
            TargetObject = path,
            Value = "Transparent"
        });
        // The trigger sits on the outer grid, while its action changes the outline inside the
        // Viewbox.
        Interaction.GetBehaviors(layoutGrid).Add(hidePathTrigger);

        var textPath = new CustomPath
        {
            Name = "TextBlock",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            ClipToBounds = false,
            Stretch = Stretch.None
        };
        nameScope.Register("TextBlock", textPath);
        textPath.Bind(CustomPath.DataProperty, new ReflectionBinding("TextGeometry"));
        textPath.Bind(Shape.FillProperty, new ReflectionBinding("Foreground"));
        textPath.Bind(Visual.IsVisibleProperty, VisibleWhen("IsPrint"));

        var contentGrid = new Grid
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
        };
        contentGrid.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width"));
        contentGrid.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height"));
        // The outline is added first, so the text shape is drawn on top of it.
        contentGrid.Children.Add(path);
        contentGrid.Children.Add(textPath);

        // Uniform stretch keeps the aspect ratio: a 200 by 100 content grid given 400 by 400 of
        // space is scaled by 2 to 400 by 200.
        var viewbox = new Viewbox
        {
            Stretch = Stretch.Uniform,
            Child = contentGrid
        };
        layoutGrid.Children.Add(viewbox);

        // The caller supplies the DataContext that all of these bindings resolve against.
        return layoutGrid;
    }
}
