/*
 * Builds a layout grid shape view in code: a Viewbox that scales a Grid holding a bound shape path
 * and a dashed carving outline. The Viewbox sets no data context, so every binding, whose path is
 * resolved through reflection, reads from the data context the Viewbox inherits. Three data
 * triggers on the Viewbox change the path's stroke thickness and the outline's visibility when
 * flags become true. Converters come from application resources, looked up once while the view is
 * built.
 */
using System;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application {
    private partial class ElementViewBuilders {
        /// <summary>
        /// The serviceProvider argument is not read; the finished view is returned as an object.
        /// </summary>
        public static object BuildLayoutGridShapeView(IServiceProvider serviceProvider) {
            var viewbox = new Viewbox();

            var layoutGrid = new Grid {
                Name = "LayoutGrid",
                ClipToBounds = false
            };

            var path = new CustomPath {
                Name = "Path",
                IsClipToSelf = true
            };

            // Dashes of 4 and gaps of 2, measured in stroke-thickness units, so the pattern scales
            // with the thickness bound later.
            var carvingPath = new Avalonia.Controls.Shapes.Path {
                Name = "CarvingPath",
                StrokeDashArray = new AvaloniaList<double> { 4d, 2d }
            };

            // The names are registered in a scope attached to the Viewbox so that lookups by name
            // inside this tree find these three controls.
            var nameScope = new NameScope();
            NameScope.SetNameScope(viewbox, nameScope);
            nameScope.Register("LayoutGrid", layoutGrid);
            nameScope.Register("Path", path);
            nameScope.Register("CarvingPath", carvingPath);

            var behaviors = Interaction.GetBehaviors(viewbox);
            // Trigger values are the string "True", which the behavior compares with the bound
            // flag; when IsFill matches, StrokeThickness is set to the null setValue.
            behaviors.Add(CreateTrigger("IsFill", "True", "StrokeThickness", path, null));
            // This trigger and the next both write the outline's IsVisible, as does the
            // multi-binding on that property further down.
            behaviors.Add(CreateTrigger("IsCarvingPath", "True", "IsVisible", carvingPath, "True"));
            behaviors.Add(CreateTrigger("OwnerDocument.IsHideCarvingPath", "True", "IsVisible", carvingPath, "False"));

            viewbox.Child = layoutGrid;

            // The grid takes the model's size, and the Viewbox then scales that fixed size to the
            // space it is given.
            layoutGrid.Bind(Layoutable.WidthProperty, CreateBinding("Width"));
            layoutGrid.Bind(Layoutable.HeightProperty, CreateBinding("Height"));
            layoutGrid.Bind(Panel.BackgroundProperty, CreateBinding("DisplayBackground"));

            layoutGrid.Children.Add(path);
            path.Bind(Layoutable.WidthProperty, CreateBinding("Width"));
            path.Bind(Layoutable.HeightProperty, CreateBinding("Height"));
            path.Bind(CustomPath.DataProperty, CreateBinding("Geometry"));
            path.Bind(Shape.FillProperty, CreateBinding("Fill"));
            path.Bind(Shape.StrokeProperty, CreateBinding("DisplayForeground"));
            path.Bind(Shape.StrokeDashArrayProperty, CreateBinding("StrokeDashArray"));

            // A multi-binding with a single child sends the raw StrokeThickness through the
            // application converter into DisplayStrokeThickness.
            var strokeThicknessBinding = new MultiBinding {
                Converter = (IMultiValueConverter)FindAppResource("LayoutScaleConverter")
            };
            strokeThicknessBinding.Bindings.Add(CreateBinding("StrokeThickness"));
            path.Bind(CustomPath.DisplayStrokeThicknessProperty, strokeThicknessBinding);

            // The path's visibility comes from the converter combining the document's read-only
            // flag with IsPrint.
            var pathVisibilityBinding = new MultiBinding {
                Converter = (IMultiValueConverter)FindAppResource("MultiConditionToVisibility")
            };
            pathVisibilityBinding.Bindings.Add(CreateBinding("OwnerDocument.IsReadOnly"));
            pathVisibilityBinding.Bindings.Add(CreateBinding("IsPrint"));
            path.Bind(Visual.IsVisibleProperty, pathVisibilityBinding);

            layoutGrid.Children.Add(carvingPath);
            carvingPath.Bind(Avalonia.Controls.Shapes.Path.DataProperty, CreateBinding("Geometry"));
            // A resource observable keeps the stroke up to date when the resource changes.
            carvingPath.Bind(Shape.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));

            // The outline's thickness comes from the document scale, passed through the converter,
            // rather than from the model.
            var carvingThicknessBinding = CreateBinding("OwnerDocument.ActualScale");
            carvingThicknessBinding.Converter = (IValueConverter)FindAppResource("ReverseDoubleConverter");
            carvingPath.Bind(Shape.StrokeThicknessProperty, carvingThicknessBinding);

            // The outline is shown or hidden by combining the document's read-only flag with
            // IsCarve.
            var carvingVisibilityBinding = new MultiBinding {
                Converter = (IMultiValueConverter)FindAppResource("MultiConditionToVisibility")
            };
            carvingVisibilityBinding.Bindings.Add(CreateBinding("OwnerDocument.IsReadOnly"));
            carvingVisibilityBinding.Bindings.Add(CreateBinding("IsCarve"));
            carvingPath.Bind(Visual.IsVisibleProperty, carvingVisibilityBinding);

            return viewbox;
        }

        /// <summary>
        /// Binds the trigger to bindingPath; when the bound value equals triggerValue, the action
        /// sets propertyName on target to setValue.
        /// </summary>
        private static DataTriggerBehavior CreateTrigger(string bindingPath, object triggerValue, string propertyName, object target, object setValue) {
            var trigger = new DataTriggerBehavior {
                Value = triggerValue
            };
            trigger.Bind(DataTriggerBehavior.BindingProperty, CreateBinding(bindingPath));

            var action = new ChangePropertyAction {
                PropertyName = propertyName,
                TargetObject = target,
                Value = setValue
            };
            trigger.Actions.Add(action);

            return trigger;
        }

        private static ReflectionBinding CreateBinding(string bindingPath) {
            return new ReflectionBinding {
                Path = bindingPath
            };
        }

        /// <summary>
        /// Gives null when no application is running; a resource of the wrong type makes the
        /// callers' casts throw.
        /// </summary>
        private static object FindAppResource(string key) {
            return Application.Current?.FindResource(key);
        }
    }
}
