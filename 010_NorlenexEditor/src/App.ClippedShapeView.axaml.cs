/*
 * Builds in code the view for a clipped shape element. The view is a Viewbox holding a Grid with
 * two CustomPath children. One path draws the element's geometry with fill and stroke; the other
 * draws a dashed outline of the same geometry for carving. Every property binding uses a
 * reflection path resolved against the inherited DataContext, so the tree shows nothing useful
 * until a view model with these properties is assigned. Data triggers on the Viewbox change
 * properties on the paths, and converters are looked up by key in application resources.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core.Plugins;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Skia;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using norlenex;
using norlenex.Core.Assembly;
using norlenex.ViewModels;
using Norlenex.Document.Views.Controls;
using ReactiveUI.Builder;
using System;
using System.IO;
using ToolBarControls.Avalonia.Models;
using ReflectionBinding = Avalonia.Data.Binding;

using static norlenex.ViewModels.DocumentViewModel;
using static norlenex.ViewModels.ListViewModelCommon;

namespace norlenex.Editor
{
  public partial class App : Avalonia.Application
  {
    private partial class ElementViewBuilders
    {
      public static object BuildClippedShapeView(IServiceProvider serviceProvider)
      {
        var viewbox = new Viewbox();
        // The name scope on the root registers both paths under "Path" and "CarvingPath", so they
        // can be found by name within this view.
        var nameScope = new NameScope();
        NameScope.SetNameScope(viewbox, nameScope);

        var grid = new Grid();
        var path = new CustomPath { Name = "Path" };
        var carvingPath = new CustomPath { Name = "CarvingPath" };
        nameScope.Register("Path", path);
        nameScope.Register("CarvingPath", carvingPath);

        var behaviors = Interaction.GetBehaviors(viewbox);
        // When IsFill matches, StrokeThickness on the main path is set to null.
        behaviors.Add(CreateDataTrigger("IsFill", "StrokeThickness", path, null));
        // This trigger and the next both write IsVisible on the carving path, as does the binding
        // set later. Whichever of them changes the property last decides what is shown.
        behaviors.Add(CreateDataTrigger("IsCarvingPath", "IsVisible", carvingPath, "True"));
        behaviors.Add(CreateDataTrigger("OwnerDocument.IsHideCarvingPath", "IsVisible", carvingPath, "False"));

        viewbox.Child = grid;
        grid.Bind(Panel.BackgroundProperty, new ReflectionBinding { Path = "DisplayBackground" });
        grid.ClipToBounds = false;

        grid.Children.Add(path);
        path.Bind(Layoutable.WidthProperty, new ReflectionBinding { Path = "Width" });
        path.Bind(Layoutable.HeightProperty, new ReflectionBinding { Path = "Height" });
        path.Bind(CustomPath.DataProperty, new ReflectionBinding { Path = "Geometry" });
        path.Bind(Shape.FillProperty, new ReflectionBinding { Path = "Fill" });
        // Stretch None draws the geometry in its own coordinates inside the bound Width and Height
        // box. Any scaling comes from the outer Viewbox fitting the Grid.
        path.IsClipToSelf = true;
        path.Stretch = Stretch.None;
        path.Bind(Shape.StrokeProperty, new ReflectionBinding { Path = "DisplayForeground" });
        path.Bind(Shape.StrokeDashArrayProperty, new ReflectionBinding { Path = "StrokeDashArray" });
        // The displayed thickness is a multi-binding with a single input, StrokeThickness, passed
        // through LayoutScaleConverter.
        path.Bind(CustomPath.DisplayStrokeThicknessProperty, new MultiBinding
        {
          Converter = FindAppResource<IMultiValueConverter>("LayoutScaleConverter"),
          Bindings =
          {
            new ReflectionBinding { Path = "StrokeThickness" }
          }
        });
        // Visibility is computed by MultiConditionToVisibility from the document's read-only flag
        // and IsPrint.
        path.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
          Converter = FindAppResource<IMultiValueConverter>("MultiConditionToVisibility"),
          Bindings =
          {
            new ReflectionBinding { Path = "OwnerDocument.IsReadOnly" },
            new ReflectionBinding { Path = "IsPrint" }
          }
        });

        grid.Children.Add(carvingPath);
        carvingPath.Bind(CustomPath.DataProperty, new ReflectionBinding { Path = "Geometry" });
        carvingPath.Bind(Shape.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
        // Avalonia scales dash array entries by stroke thickness, so this gives dashes of 4 and
        // gaps of 2 thickness units.
        carvingPath.StrokeDashArray = new AvaloniaList<double> { 4d, 2d };
        // The outline's thickness follows the document's ActualScale through
        // ReverseDoubleConverter rather than the element's own stroke.
        carvingPath.Bind(Shape.StrokeThicknessProperty, new ReflectionBinding
        {
          Path = "OwnerDocument.ActualScale",
          Converter = FindAppResource<IValueConverter>("ReverseDoubleConverter")
        });
        carvingPath.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
          Converter = FindAppResource<IMultiValueConverter>("MultiConditionToVisibility"),
          Bindings =
          {
            new ReflectionBinding { Path = "OwnerDocument.IsReadOnly" },
            new ReflectionBinding { Path = "IsCarve" }
          }
        });

        return viewbox;
      }

      /// <summary>
      /// Every trigger built here fires when the bound value matches the string "True". It then
      /// sets propertyName on target to value.
      /// </summary>
      private static DataTriggerBehavior CreateDataTrigger(string bindingPath, string propertyName, AvaloniaObject target, object? value)
      {
        var trigger = new DataTriggerBehavior();
        trigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding { Path = bindingPath });
        trigger.Value = "True";

        var action = new ChangePropertyAction
        {
          PropertyName = propertyName,
          TargetObject = target,
          Value = value
        };
        trigger.Actions.Add(action);
        return trigger;
      }

      /// <summary>
      /// Returns null if there is no current application, the key is absent, or the resource is not
      /// a T. The null is then handed to the binding as its converter.
      /// </summary>
      private static T? FindAppResource<T>(string key) where T : class
      {
        return Avalonia.Application.Current?.FindResource(key) as T;
      }
    }
  }
}
