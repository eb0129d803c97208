/*
 * Builds, in code, the view for a line element: a stretched grid that hosts one Line shape whose
 * geometry, stroke and visibility are bound by property path to the data context. The grid gets
 * its own name scope so that "LayoutGrid" and "Path" resolve inside this view. A data trigger on
 * the grid changes the line's thickness, dash pattern and stroke while IsCarvingPath matches
 * "True". Converters are fetched by key from application resources while the view is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using System;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    private partial class ElementViewBuilders
    {
        public static object BuildLineElementView(IServiceProvider serviceProvider)
        {
            var layout = new Grid
            {
                Name = "LayoutGrid",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            // A fresh scope per built view keeps the "LayoutGrid" and "Path" names from clashing
            // when many line views exist at once.
            var nameScope = new NameScope();
            NameScope.SetNameScope(layout, nameScope);
            nameScope.Register("LayoutGrid", layout);

            layout.Bind(Panel.BackgroundProperty, new ReflectionBinding("Background"));
            // Visibility depends on both the document's read-only flag and IsPrint; the
            // MultiConditionToVisibility resource decides how the two combine.
            layout.Bind(Visual.IsVisibleProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)FindResource("MultiConditionToVisibility"),
                Bindings =
                {
                    new ReflectionBinding { Path = "OwnerDocument.IsReadOnly" },
                    new ReflectionBinding { Path = "IsPrint" }
                }
            });

            var path = new Line();

            // The trigger compares the bound IsCarvingPath value against the string "True" and
            // runs all three actions below when it matches.
            var dataTrigger = new DataTriggerBehavior
            {
                Value = "True"
            };
            dataTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("IsCarvingPath"));

            var thicknessAction = new ChangePropertyAction
            {
                PropertyName = "StrokeThickness",
                TargetObject = path
            };
            // While carving, the thickness follows the document's ActualScale after
            // ReverseDoubleConverter, so it changes as the scale changes.
            thicknessAction.Bind(ChangePropertyAction.ValueProperty, new ReflectionBinding("OwnerDocument.ActualScale")
            {
                Converter = (IValueConverter)FindResource("ReverseDoubleConverter")
            });
            dataTrigger.Actions.Add(thicknessAction);

            var dashAction = new ChangePropertyAction
            {
                PropertyName = "StrokeDashArray",
                TargetObject = path,
                Value = "4,2"
            };
            dataTrigger.Actions.Add(dashAction);

            var strokeAction = new ChangePropertyAction
            {
                PropertyName = "Stroke",
                TargetObject = path
            };
            // The stroke comes from the CarvingPathStroke resource as looked up from the line's
            // own place in the tree, and it updates if that resource changes.
            strokeAction.Bind(ChangePropertyAction.ValueProperty, path.GetResourceObservable("CarvingPathStroke"));
            dataTrigger.Actions.Add(strokeAction);

            Interaction.GetBehaviors(layout).Add(dataTrigger);

            layout.Children.Add(path);
            path.Name = "Path";
            nameScope.Register("Path", path);
            path.VerticalAlignment = VerticalAlignment.Center;

            // X runs from 0 to the line's own width. Y1 and Y2 go through the same converter from
            // the same height, so both ends share one y and the line is horizontal.
            LineExtensions.SetX1(path, 0d);
            path.Bind(LineExtensions.X2Property, new ReflectionBinding("Bounds.Width")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self)
            });
            path.Bind(LineExtensions.Y1Property, new ReflectionBinding("Bounds.Height")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = (IValueConverter)FindResource("ScaleValueConverter")
            });
            path.Bind(LineExtensions.Y2Property, new ReflectionBinding("Bounds.Height")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = (IValueConverter)FindResource("ScaleValueConverter")
            });
            path.Bind(Shape.FillProperty, new ReflectionBinding("Fill"));
            path.Bind(Shape.StrokeProperty, new ReflectionBinding("DisplayForeground"));
            path.Bind(Shape.StrokeDashArrayProperty, new ReflectionBinding("StrokeDashArray"));
            // Height and StrokeThickness come from the same inputs and converter, so the line's
            // box is as tall as its stroke.
            path.Bind(Layoutable.HeightProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)FindResource("LayoutScaleConverter"),
                Bindings =
                {
                    new ReflectionBinding { Path = "StrokeThickness" },
                    new ReflectionBinding { Path = "OwnerDocument.LayoutScale" }
                }
            });
            path.Bind(Shape.StrokeThicknessProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)FindResource("LayoutScaleConverter"),
                Bindings =
                {
                    new ReflectionBinding { Path = "StrokeThickness" },
                    new ReflectionBinding { Path = "OwnerDocument.LayoutScale" }
                }
            });

            return layout;
        }

        /// <summary>
        /// Returns null when there is no current application or the key is not found. The casts
        /// above then yield a null converter.
        /// </summary>
        private static object? FindResource(string key) => Application.Current?.FindResource(key);
    }
}
