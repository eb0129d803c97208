/*
 * Builds a carving element's view in code rather than markup. The root is a Viewbox that scales a
 * Grid, sized from the bound Width and Height, to the space it gets. The Grid layers two
 * CustomPath controls: a dashed outline drawn from PathGeometry and a filled shape drawn from
 * TextGeometry. Each one's visibility comes from a converter that combines the document's
 * read-only flag with IsCarve or IsPrint. A data trigger on the Viewbox makes the outline's stroke
 * transparent whenever the owner document sets IsHideCarvingPath.
 */
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Themes.Fluent;
using System;
using System.IO;
using norlenex.util;
using Avalonia.Platform;
using norlenex.languages;
using Svg.Skia;
using ToolBarControls.Avalonia;
using Avalonia.Controls;
using Avalonia.Collections;
using norlenex.print;
using norlenex.util.config;
using Norlenex.document.templates;
using Avalonia.Markup.Xaml.Templates;
using norlenex.webApi;
using System.Collections.Concurrent;
using Avalonia.Controls.Templates;
using Norlenex.Editor.Enums;
using Norlenex.Document.Views.Controls;
using AvaloniaProgressRing;
using Avalonia.Controls.Shapes;
using Svg.Controls.Skia;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Avalonia.Xaml.Interactions.DragAndDrop;
using norlenex.Editor.Views;
using Avalonia.Controls.Presenters;
using norlenex.Editor.Utils;
using norlenex.constant;
using System.ComponentModel;
using norlenex.encryption.util;
using norlenex.EDocumentPreview.Util;
using Microsoft.Extensions.Hosting;
using System.IO.Compression;
using norlenex.Editor.Services;
using norlenex.Editor.Models.Svg;
using norlenex.Editor.ViewModels;
using Norlenex.Editor.Views;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor
{
    public partial class App : Application
    {
        #region 模块
        /// <summary>
        /// Reads the shared AppContext.myApp on every access, so it returns null until that field
        /// has been set.
        /// </summary>
        public MyApp? GlobalApp { get { return norlenex.util.AppContext.myApp; } }
        #endregion

        /// <summary>
        /// The override has an empty body, so the base Initialize is not called from here.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// Each call returns a new tree. None of the bindings has a Source, so they resolve against
        /// whatever DataContext the returned Viewbox inherits where it is placed.
        /// </summary>
        private Control BuildCarvingElementView()
        {
            // The scope is attached to the Viewbox, so "Path" and "TextBlock" can be found by name
            // within this tree.
            var nameScope = new NameScope();
            var viewbox = new Viewbox();
            NameScope.SetNameScope(viewbox, nameScope);

            var grid = new Grid { ClipToBounds = false };
            grid.Bind(Grid.WidthProperty, new ReflectionBinding("Width"));
            grid.Bind(Grid.HeightProperty, new ReflectionBinding("Height"));
            grid.Bind(Grid.BackgroundProperty, new ReflectionBinding("DisplayBackground"));
            viewbox.Child = grid;

            // With Stretch None the geometry is drawn at its own coordinates. The dash pattern of
            // 4 on and 2 off is measured in multiples of the stroke thickness.
            var carvingPath = new CustomPath
            {
                Name = "Path",
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                ClipToBounds = false,
                Stretch = Avalonia.Media.Stretch.None,
                StrokeDashArray = new AvaloniaList<double> { 4d, 2d }
            };
            nameScope.Register("Path", carvingPath);
            carvingPath.Bind(CustomPath.WidthProperty, new ReflectionBinding("Width"));
            carvingPath.Bind(CustomPath.HeightProperty, new ReflectionBinding("Height"));
            carvingPath.Bind(CustomPath.DataProperty, new ReflectionBinding("PathGeometry"));
            // A resource observable keeps the stroke in step if the "CarvingPathStroke" resource
            // changes, for example when the theme changes.
            carvingPath.Bind(CustomPath.StrokeProperty, carvingPath.GetResourceObservable("CarvingPathStroke"));
            // The stroke thickness is not fixed. It comes from the owner document's ActualScale
            // after passing through the converter.
            carvingPath.Bind(CustomPath.StrokeThicknessProperty, new ReflectionBinding("OwnerDocument.ActualScale")
            {
                Converter = this.FindResource("ReverseDoubleConverter") as Avalonia.Data.Converters.IValueConverter
            });
            // The outline's visibility is whatever the multi-value converter returns for the pair
            // (IsReadOnly, IsCarve).
            carvingPath.Bind(CustomPath.IsVisibleProperty, new MultiBinding
            {
                Converter = this.FindResource("MultiConditionConverter") as Avalonia.Data.Converters.IMultiValueConverter,
                Bindings =
                {
                    new ReflectionBinding("OwnerDocument.IsReadOnly"),
                    new ReflectionBinding("IsCarve")
                }
            });
            grid.Children.Add(carvingPath);

            // This path has no stroke, only the DisplayForeground fill, so it shows the text
            // geometry as solid shapes.
            var textPath = new CustomPath
            {
                Name = "TextBlock",
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                ClipToBounds = false,
                Stretch = Avalonia.Media.Stretch.None
            };
            nameScope.Register("TextBlock", textPath);
            textPath.Bind(CustomPath.DataProperty, new ReflectionBinding("TextGeometry"));
            textPath.Bind(CustomPath.FillProperty, new ReflectionBinding("DisplayForeground"));
            textPath.Bind(CustomPath.IsVisibleProperty, new MultiBinding
            {
                Converter = this.FindResource("MultiConditionConverter") as Avalonia.Data.Converters.IMultiValueConverter,
                Bindings =
                {
                    new ReflectionBinding("OwnerDocument.IsReadOnly"),
                    new ReflectionBinding("IsPrint")
                }
            });
            grid.Children.Add(textPath);

            // The bound value is compared with the string "True", so the action runs once
            // IsHideCarvingPath becomes true.
            var hideCarvingPathTrigger = new DataTriggerBehavior
            {
                ComparisonCondition = ComparisonConditionType.Equal,
                Value = "True"
            };
            hideCarvingPathTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("OwnerDocument.IsHideCarvingPath"));
            // This only makes the stroke transparent. The outline keeps its visibility and layout,
            // so it still takes part in layout and sizing.
            hideCarvingPathTrigger.Actions.Add(new ChangePropertyAction
            {
                PropertyName = "Stroke",
                TargetObject = carvingPath,
                Value = "Transparent"
            });
            // The trigger is attached to the Viewbox, so its binding resolves against the same
            // inherited DataContext as the paths.
            Interaction.GetBehaviors(viewbox).Add(hideCarvingPathTrigger);

            return viewbox;
        }
    }
}
