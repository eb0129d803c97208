/*
 * Builds two pieces of styling in code for ConnectedPrinterView: a TextBox template and a
 * TabControl theme. In the TextBox template, a rounded, clipped border holds a grid. The grid
 * overlays a label showing the control's Tag beneath a ScrollViewer that hosts the TextPresenter.
 * Template bindings carry the TextBox's padding, alignments, caret, selection, password settings
 * and text into those parts. The TabControl theme sets fixed brushes and spacing and takes its
 * template from TemplateBuilders. Neither method keeps state, so each call returns a new template
 * or theme.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Norlenex.Document.Views.Controls;

namespace norlenex.Editor.Views.Home;

public partial class ConnectedPrinterView : UserControl
{
    private static FuncControlTemplate<TextBox> CreateTipTextBoxTemplate()
    {
        // The factory runs for each TextBox that applies this template. Each named part is
        // registered in scope so that lookups by name from the TextBox or from styles can find it.
        return new FuncControlTemplate<TextBox>((textBox, scope) =>
        {
            var border = new ClippedBorder();
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            // Values set at Template priority can still be overridden by styles or local values.
            // Clipping together with the 5-pixel corner radius keeps the children inside the
            // rounded corners.
            border.SetValue(Visual.ClipToBoundsProperty, true, BindingPriority.Template);
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(5), BindingPriority.Template);

            var grid = new Grid();
            grid.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            border.Child = grid;

            // The label and the ScrollViewer share the grid's single cell, and the label is added
            // first. Because of that order, the text host is drawn over the label.
            var tipLabel = new ContentControl { Name = "TipLabel" };
            scope.Register("TipLabel", tipLabel);
            // The label takes the TextBox padding as its margin, just as the TextPresenter does,
            // so the label text lines up with typed text. Its own padding is zeroed so that offset
            // is not added twice.
            tipLabel.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            tipLabel.SetValue(TemplatedControl.PaddingProperty, new Thickness(0), BindingPriority.Template);
            tipLabel.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(TextBox.HorizontalContentAlignmentProperty));
            tipLabel.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(TextBox.VerticalContentAlignmentProperty));
            // The label's content comes from the TextBox's Tag, so whatever is put in Tag is what
            // the label shows.
            tipLabel.Bind(ContentControl.ContentProperty, new TemplateBinding(Control.TagProperty));
            // A resource observable is used so the label's brush follows changes to the
            // Input.Foreground.LightLight resource, such as a theme switch.
            tipLabel.Bind(TemplatedControl.ForegroundProperty, tipLabel.GetResourceObservable("Input.Foreground.LightLight"));
            // With hit testing off, clicks on the label fall through to the text area. The label
            // starts hidden at Template priority, so only a style or local value can show it.
            tipLabel.SetValue(InputElement.IsHitTestVisibleProperty, false, BindingPriority.Template);
            tipLabel.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            tipLabel.SetValue(Visual.OpacityProperty, 0.9, BindingPriority.Template);
            grid.Children.Add(tipLabel);

            var contentHost = new ScrollViewer { Name = "PART_ContentHost" };
            scope.Register("PART_ContentHost", contentHost);
            contentHost.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            contentHost.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
            contentHost.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            // Foreground is bound twice, once for the control and once as the inherited text
            // foreground, so the presenter's text picks up the TextBox foreground.
            contentHost.Bind(TextElement.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            contentHost.Bind(Layoutable.UseLayoutRoundingProperty, new TemplateBinding(Layoutable.UseLayoutRoundingProperty));
            contentHost.Bind(ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty));
            grid.Children.Add(contentHost);

            var textPresenter = new TextPresenter { Name = "PART_TextPresenter" };
            scope.Register("PART_TextPresenter", textPresenter);
            textPresenter.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            textPresenter.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(TextBox.HorizontalContentAlignmentProperty));
            textPresenter.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(TextBox.VerticalContentAlignmentProperty));
            textPresenter.Bind(TextPresenter.CaretIndexProperty, new TemplateBinding(TextBox.CaretIndexProperty));
            textPresenter.Bind(TextPresenter.PasswordCharProperty, new TemplateBinding(TextBox.PasswordCharProperty));
            textPresenter.Bind(TextPresenter.RevealPasswordProperty, new TemplateBinding(TextBox.RevealPasswordProperty));
            textPresenter.Bind(TextPresenter.SelectionEndProperty, new TemplateBinding(TextBox.SelectionEndProperty));
            textPresenter.Bind(TextPresenter.SelectionStartProperty, new TemplateBinding(TextBox.SelectionStartProperty));
            // Text is the only TwoWay binding here, so typed text flows back into TextBox.Text;
            // every other presenter property only follows the TextBox.
            textPresenter.Bind(TextPresenter.TextProperty, new TemplateBinding(TextBox.TextProperty) { Mode = BindingMode.TwoWay });
            textPresenter.Bind(TextPresenter.TextAlignmentProperty, new TemplateBinding(TextBox.TextAlignmentProperty));
            textPresenter.Bind(TextPresenter.TextWrappingProperty, new TemplateBinding(TextBox.TextWrappingProperty));
            contentHost.Content = textPresenter;

            return border;
        });
    }

    private static ControlTheme CreateTabControlTheme()
    {
        // The setters apply at style priority, so local values on a TabControl still win. The
        // foreground is a dynamic resource and follows changes to ControlTextBrush.
        return new ControlTheme(typeof(TabControl))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(2)),
                new Setter(TabControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(TabControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(Color.Parse("#FFFFFFFF"))),
                new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(Color.Parse("#FFACACAC"))),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("ControlTextBrush")),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<TabControl>((_, scope) =>
                {
                    // BuildTabControlTemplate registers the template's parts in the name scope its
                    // services give.
                    var services = new System.ComponentModel.Design.ServiceContainer();
                    // A new container is made each time the template is applied, so each
                    // TabControl registers its parts in its own scope.
                    services.AddService(typeof(INameScope), scope);
                    return (Control)TemplateBuilders.BuildTabControlTemplate(services);
                }))
            }
        };
    }
}
