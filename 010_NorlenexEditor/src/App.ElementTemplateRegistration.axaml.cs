using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Controls.Templates;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.Converters;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Document.Views.ViewModels.Tables;
using PathViewModel = Norlenex.Document.Views.ViewModels.Paths.PathViewModel;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Threading;
using System.Runtime;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor
{
    public partial class App : Avalonia.Application
    {
        /// <summary>
        /// Registers the views of the document elements, which the builders of the App files
        /// make in code, as the application's data templates, and the keyed templates and
        /// converters those builders look up. The element presenters (DocumentElementView, the
        /// edit containers, the combination panel) find an element's view here by its view
        /// model's type; the more specific types come first, as the first match wins.
        /// Initialize calls it after App.axaml is loaded.
        /// </summary>
        public void AddElementTemplates()
        {
            Resources["MultiConditionToVisibility"] = new MultiConditionVisibilityConverter();
            Resources["MultiConditionOtherConverter"] = new MultiConditionVisibilityConverter();
            Resources["MultiConditionConverter"] = new MultiConditionConverter();
            Resources["LayoutScaleConverter"] = new LayoutScaleConverter();
            Resources["LayoutThicknessScaleConverter"] = new LayoutThicknessScaleConverter();
            Resources["DisplayFontSizeConverter"] = new DisplayFontSizeConverter();
            Resources["ReverseDoubleConverter"] = new ReverseDoubleConverter();
            Resources["ScaleValueConverter"] = new ScaleValueConverter { Scale = 0.5 };

            Resources["DefaultBarCodeDetailDataTemplate"] = new FuncDataTemplate<DefaultBarCodeDetailViewModel>((_, _) => BuildBarCodeElementLayout());
            Resources["DefaultImageTemplate"] = new FuncDataTemplate<ImageViewModel>((_, _) => BuildImage());
            Resources["SvgImageTemplate"] = new FuncDataTemplate<ImageViewModel>((_, _) => BuildSvgImage());
            Resources["TableEditView"] = new FuncDataTemplate<TableViewModel>((_, _) => BuildTableEditView());
            Resources["TableView"] = new FuncDataTemplate<TableViewModel>((_, _) => BuildReadOnlyTableView());

            // The text box that stands over an element while its text is edited on the canvas (a
            // double click), which the edit container looks up as "EditTemplate.{view model}".
            var editTemplate = new FuncDataTemplate<DocumentElementViewModel>((_, _) => BuildEditTextBox());
            foreach (var type in new[] { typeof(TextElementViewModel), typeof(BarCodeViewModel), typeof(TwoDimensionalCodeViewModel), typeof(TextPathElementViewModel) })
                Resources[$"EditTemplate.{type.Name}"] = editTemplate;

            DataTemplates.Add(new FuncDataTemplate<DateTimeElementViewModel>((_, _) => (Control)ElementViewBuilders.BuildDateTimeElementView(null)));
            DataTemplates.Add(new FuncDataTemplate<TextPathElementViewModel>((_, nameScope) => BuildTextPathElementView(nameScope)));
            DataTemplates.Add(new FuncDataTemplate<BarCodeViewModel>((_, nameScope) => ElementTemplates.BuildDetailElement(nameScope)));
            // The text element's view: its text as set, or stretched to the element when IsFill.
            DataTemplates.Add(new FuncDataTemplate<TextElementViewModel>((_, nameScope) => BuildTextElementView(nameScope)));
            DataTemplates.Add(new FuncDataTemplate<TwoDimensionalCodeViewModel>((_, nameScope) => ElementTemplates.BuildBarCodeElement(nameScope)));
            DataTemplates.Add(new FuncDataTemplate<ImageViewModel>((_, nameScope) => ElementTemplates.BuildImageElement(nameScope)));
            DataTemplates.Add(new FuncDataTemplate<TableViewModel>((_, _) => BuildLayoutPanel()));
            DataTemplates.Add(new FuncDataTemplate<LineViewModel>((_, _) => (Control)ElementViewBuilders.BuildLineElementView(null)));
            DataTemplates.Add(new FuncDataTemplate<RectangleViewModel>((_, _) => BuildShapeView()));
            DataTemplates.Add(new FuncDataTemplate<Norlenex.Document.Views.ViewModels.Paths.LineWithCapsViewModel>((_, _) => BuildPathElementView(clipToSelf: false)));
            DataTemplates.Add(new FuncDataTemplate<PathViewModel>((_, _) => BuildPathElementView()));
            DataTemplates.Add(new FuncDataTemplate<CombinationViewModel>((_, _) => CreateElementsPanel()));
            // A barcode's bars and text line (BarCodeViewModel.Detail).
            DataTemplates.Add(new FuncDataTemplate<DefaultBarCodeDetailViewModel>((_, _) => (Control)ElementViewBuilders.BuildBarCodeDetailHost(null)));
        }

        /// <summary>
        /// An element's text, editable in place, in the element's font at its displayed size.
        /// </summary>
        private Control BuildEditTextBox()
        {
            var textBox = new EditTextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                BorderThickness = new Thickness(0),
                [!TextBox.TextProperty] = new ReflectionBinding("Text") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                [!TemplatedControl.FontFamilyProperty] = new ReflectionBinding("FontFamily"),
                [!TemplatedControl.FontStyleProperty] = new ReflectionBinding("FontStyle"),
                [!TemplatedControl.FontWeightProperty] = new ReflectionBinding("FontWeight"),
                [!TemplatedControl.ForegroundProperty] = new ReflectionBinding("DisplayForeground"),
                [!TemplatedControl.BackgroundProperty] = new ReflectionBinding("DisplayBackground"),
                [!TextBox.TextAlignmentProperty] = new ReflectionBinding("TextAlignment"),
                [!TemplatedControl.FontSizeProperty] = new MultiBinding
                {
                    Converter = (IMultiValueConverter)Resources["DisplayFontSizeConverter"],
                    Bindings =
                    {
                        new ReflectionBinding("FontSize"),
                        new ReflectionBinding("OwnerDocument.FontSizeDisplayScale"),
                        new ReflectionBinding("OwnerDocument.LayoutScale"),
                    },
                },
            };
            textBox.Bind(StyledElement.ThemeProperty, textBox.GetResourceObservable("CustemEditBoxStyle"));
            return textBox;
        }

        /// <summary>
        /// The picture of an image element (DefaultImageTemplate), stretched to the element.
        /// </summary>
        private static Control BuildImage() => new Image
        {
            Stretch = Stretch.Fill,
            [!Image.SourceProperty] = new ReflectionBinding("ImageSource"),
        };

        /// <summary>
        /// An SVG image element (SvgImageTemplate): the SVG text of its file, stretched to the
        /// element.
        /// </summary>
        private static Control BuildSvgImage() => new Avalonia.Svg.Skia.Svg(new Uri("avares://norlenex.Editor/"))
        {
            Stretch = Stretch.Fill,
            [!Avalonia.Svg.Skia.Svg.SourceProperty] = new ReflectionBinding("SVGContent"),
        };

        /// <summary>
        /// A table's grid (TableEditView), drawn from the table view model's cells, rows and
        /// columns in its border colour; its cells are edited in place.
        /// </summary>
        private static Control BuildTableEditView() => new TableView
        {
            // The grid is laid out in label units (millimetres), which rounding to whole units
            // would shift by up to half a unit, past the element's edge.
            UseLayoutRounding = false,
            [!TableView.CellsProperty] = new ReflectionBinding("Cells"),
            [!TableView.RowsProperty] = new ReflectionBinding("Rows"),
            [!TableView.ColumnsProperty] = new ReflectionBinding("Columns"),
            [!TableView.BorderThicknessProperty] = new ReflectionBinding("BorderThickness"),
            [!TableView.BorderBrushProperty] = new ReflectionBinding("DisplayForeground"),
            [!TableView.ShowOuterFrameProperty] = new ReflectionBinding("ShowOuterFrame"),
            [!TableView.ShowInnerFrameProperty] = new ReflectionBinding("ShowInnerFrame"),
            [!TableView.StrokeDashArrayProperty] = new ReflectionBinding("StrokeDashArray"),
        };

        /// <summary>
        /// The same grid, read-only (TableView), for the print and preview views.
        /// </summary>
        private static Control BuildReadOnlyTableView() => new ReadOnlyTableView
        {
            UseLayoutRounding = false,
            [!ReadOnlyTableView.CellsProperty] = new ReflectionBinding("Cells"),
            [!ReadOnlyTableView.RowsProperty] = new ReflectionBinding("Rows"),
            [!ReadOnlyTableView.ColumnsProperty] = new ReflectionBinding("Columns"),
            [!ReadOnlyTableView.BorderThicknessProperty] = new ReflectionBinding("BorderThickness"),
            [!ReadOnlyTableView.BorderBrushProperty] = new ReflectionBinding("DisplayForeground"),
            [!ReadOnlyTableView.ShowOuterFrameProperty] = new ReflectionBinding("ShowOuterFrame"),
            [!ReadOnlyTableView.ShowInnerFrameProperty] = new ReflectionBinding("ShowInnerFrame"),
            [!ReadOnlyTableView.StrokDashArrayProperty] = new ReflectionBinding("StrokeDashArray"),
            [!ReadOnlyTableView.CellAngleProperty] = new ReflectionBinding("CellAngle"),
            [!ReadOnlyTableView.PaddingProperty] = new ReflectionBinding("Padding"),
        };

        /// <summary>
        /// A text element's text laid out in its box, as the date/time view lays out its date.
        /// </summary>
        private static Control BuildUnfilledContent(INameScope nameScope)
        {
            var textBlock = ElementViewBuilders.CreateTextBlock("Text");
            nameScope?.Register("TextBlock", textBlock);
            return textBlock;
        }

        private Avalonia.Controls.Control BuildTextElementView(Avalonia.Controls.INameScope nameScope)
        {
            // The mirror (ScaleX/ScaleY of -1) turns the content about its centre (WPF's relative
            // origin 0.5,0.5; about the top-left corner it left the element's box).
            Norlenex.Document.Views.ElementLayoutRoot layoutRoot = new Norlenex.Document.Views.ElementLayoutRoot()
            {
                HorizontalAlignment=Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment=Avalonia.Layout.VerticalAlignment.Stretch,
                RenderTransformOrigin=new Avalonia.RelativePoint(0.5,0.5,Avalonia.RelativeUnit.Relative),
            };
            // A transform has no data context of its own: it reads the root's.
            var scaleTransform = new ScaleTransform();
            scaleTransform.Bind(ScaleTransform.ScaleXProperty, new ReflectionBinding("DataContext.ScaleX") { Source = layoutRoot });
            scaleTransform.Bind(ScaleTransform.ScaleYProperty, new ReflectionBinding("DataContext.ScaleY") { Source = layoutRoot });
            layoutRoot.RenderTransform = scaleTransform;
            Avalonia.Controls.ContentControl templateHost = new Avalonia.Controls.ContentControl()
            {
                Name="TemplateHost",
                HorizontalAlignment=Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment=Avalonia.Layout.VerticalAlignment.Stretch,
                ClipToBounds=false,
                [!Avalonia.Controls.ContentControl.ContentProperty] = new ReflectionBinding()
                {
                },
                FocusAdorner=null,
                Focusable=false,
                [!Avalonia.Visual.IsVisibleProperty]=new Avalonia.Data.MultiBinding()
                {
                    Converter=this.FindResource("MultiConditionToVisibility") as Avalonia.Data.Converters.IMultiValueConverter,
                    Bindings=
                    {
                        new ReflectionBinding("OwnerDocument.IsReadOnly")
                        {
                        },
                        new ReflectionBinding("IsPrint")
                        {
                        },
                    },
                },
            };
            // The null check lets the template build without a name scope. Registering makes
            // "TemplateHost" findable by name from the templated parent.
            nameScope?.Register("TemplateHost", templateHost);
            Avalonia.Xaml.Interactivity.BehaviorCollection behaviors = Avalonia.Xaml.Interactivity.Interaction.GetBehaviors(layoutRoot);
            // The trigger compares the string "True" with the bound IsFill after conversion. If
            // IsFill is neither true nor false, neither trigger fires and the host keeps its
            // current ContentTemplate.
            behaviors.Add(new Avalonia.Xaml.Interactions.Core.DataTriggerBehavior()
            {
                [!Avalonia.Xaml.Interactions.Core.DataTriggerBehavior.BindingProperty]=new ReflectionBinding("IsFill")
                {
                },
                ComparisonCondition=Avalonia.Xaml.Interactivity.ComparisonConditionType.Equal,
                Value="True",
                Actions=
                {
                    new Avalonia.Xaml.Interactions.Core.ChangePropertyAction()
                    {
                        // The property is found by name on templateHost, not on layoutRoot, so
                        // renaming the property or retargeting the action silently stops the
                        // switch.
                        PropertyName="ContentTemplate",
                        TargetObject=templateHost,
                        Value=new Avalonia.Controls.Templates.FuncDataTemplate<object>((data, contentScope) => BuildTextBlockView(contentScope)),
                    },
                },
            });
            // This pairs with the trigger above. Each build makes new template delegates, so
            // instances never share one.
            behaviors.Add(new Avalonia.Xaml.Interactions.Core.DataTriggerBehavior()
            {
                [!Avalonia.Xaml.Interactions.Core.DataTriggerBehavior.BindingProperty]=new ReflectionBinding("IsFill")
                {
                },
                ComparisonCondition=Avalonia.Xaml.Interactivity.ComparisonConditionType.Equal,
                Value="False",
                Actions=
                {
                    new Avalonia.Xaml.Interactions.Core.ChangePropertyAction()
                    {
                        PropertyName="ContentTemplate",
                        TargetObject=templateHost,
                        Value=new Avalonia.Controls.Templates.FuncDataTemplate<object>((data, contentScope) => BuildUnfilledContent(contentScope)),
                    },
                },
            });
            layoutRoot.Child = templateHost;
            return layoutRoot;
        }
    }
}
