/*
 * Builds, in code, the Avalonia visuals for the connected-printer view: a ListBoxItem control
 * theme with alternating row backgrounds, text templates that show a printer's DisplayName, and
 * two row or cell layouts that each put a connect link inside a TextBlock. Each builder takes an
 * IServiceProvider but does not read it. Each returns a fresh object typed as object, so callers
 * cast the result. The connect links bind their command through the data context of the enclosing
 * view and pass the row's own data context as the command parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using Avalonia.Xaml.Interactions.Core;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor.Views.Home;

public partial class ConnectedPrinterView : UserControl
{
    private partial class TemplateBuilders {
        /// <summary>
        /// Returns a ControlTheme for ListBoxItem whose template comes from
        /// BuildListBoxItemTemplate. It adds two nested styles that give odd and even rows
        /// different background brushes.
        /// </summary>
        public static object BuildListBoxItemTheme(IServiceProvider serviceProvider)
        {
            var controlTheme = new ControlTheme
            {
                TargetType = typeof(ListBoxItem)
            };
            controlTheme.Add(new Setter(
                TemplatedControl.TemplateProperty,
                new FuncControlTemplate<ListBoxItem>((_, scope) =>
                {
                    var border = (Border)BuildListBoxItemTemplate(serviceProvider);
                    // Registering the Border under "border" in the template's name scope makes it
                    // findable by name as a template part.
                    scope.Register("border", border);
                    return border;
                })));

            // NthChild(2, 1) matches positions 2n+1, that is rows 1, 3, 5 and so on, counting from
            // one among the item's siblings.
            var oddRowStyle = new Style(x => x.Nesting().NthChild(2, 1));
            oddRowStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(4294441466u)));
            controlTheme.Add(oddRowStyle);

            // NthChild(2, 0) matches positions 2n, that is rows 2, 4, 6, so every row gets exactly
            // one of the two backgrounds.
            var evenRowStyle = new Style(x => x.Nesting().NthChild(2, 0));
            evenRowStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(uint.MaxValue)));
            controlTheme.Add(evenRowStyle);

            return controlTheme;
        }

        /// <summary>
        /// The ContentPresenter has no bindings set here, so whatever shows the item's content
        /// relies on the templated parent.
        /// </summary>
        public static object BuildListBoxItemTemplate(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                Name = "border",
                Child = new ContentPresenter()
            };
            return border;
        }

        public static object BuildPrinterListItem(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            // The binding has no explicit source, so it resolves DisplayName against the
            // TextBlock's inherited DataContext, the list item.
            textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding { Path = "DisplayName" });
            return textBlock;
        }

        public static object BuildSelectedPrinterItem(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding { Path = "DisplayName" });
            return textBlock;
        }

        /// <summary>
        /// Builds a 25-pixel-high row. Column 0 is fixed at 190 pixels and holds the printer text;
        /// column 1 takes the remaining width and holds the right-aligned connect link.
        /// </summary>
        public static object BuildEndPointRow(IServiceProvider serviceProvider)
        {
            var root = new Grid
            {
                Name = "root",
                Height = 25.0,
                Background = new ImmutableSolidColorBrush(Colors.Transparent)
            };
            root.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(190.0, GridUnitType.Pixel)
            });
            root.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });

            var dataTrigger = new DataTriggerBehavior
            {
                ComparisonCondition = ComparisonConditionType.Equal,
                Value = "True"
            };
            // The trigger watches the Grid's own IsMouseOver. While that value equals "True", the
            // action sets the Grid's Background.
            dataTrigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding
            {
                Path = "IsMouseOver",
                RelativeSource = new RelativeSource(RelativeSourceMode.Self)
            });
            dataTrigger.Actions.Add(new ChangePropertyAction
            {
                PropertyName = "Background",
                TargetObject = root,
                Value = "Transparent"
            });
            Interaction.GetBehaviors(root).Add(dataTrigger);

            var nameText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Joins two values with no space. For a PrinterName of Lab and an IpAddress of host,
            // the text reads Lab(host).
            nameText.Bind(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0}({1})",
                Bindings =
                {
                    new ReflectionBinding { Path = "PrinterName" },
                    new ReflectionBinding { Path = "IpAddress" }
                }
            });
            root.Children.Add(nameText);

            var linkText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(linkText, 1);
            root.Children.Add(linkText);

            var connectButton = new Button();
            connectButton.Classes.Add("hyperlink");
            connectButton.Bind(Button.CommandProperty, new ReflectionBinding { Path = "#UserControlName.DataContext.ConnectTcpCommand" });
            // A binding with no path binds to the DataContext itself, so the command receives the
            // whole row item.
            connectButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            // Binding to the resource observable keeps the button text in step if the
            // ConnectedPrinterView.Connect resource changes.
            connectButton.Bind(ContentControl.ContentProperty, connectButton.GetResourceObservable("ConnectedPrinterView.Connect"));

            var hyperlinkStyle = new Style(x => x.OfType<Button>().Class("hyperlink"));
            hyperlinkStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent)));
            hyperlinkStyle.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0.0, 0.0, 0.0, 0.0)));
            hyperlinkStyle.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(Colors.Blue)));
            hyperlinkStyle.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            hyperlinkStyle.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0.0, 0.0, 0.0, 0.0)));
            connectButton.Styles.Add(hyperlinkStyle);

            // Applies only while the pointer is over a hyperlink-class button. It reaches into the
            // button's template and underlines its ContentPresenter.
            var hyperlinkHoverStyle = new Style(x => x.OfType<Button>().Class("hyperlink").Class(":pointerover").Template().OfType<ContentPresenter>());
            hyperlinkHoverStyle.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Underline));
            connectButton.Styles.Add(hyperlinkHoverStyle);

            // Adding the button as an inline hosts it inside the right-aligned TextBlock, not as a
            // direct Grid child.
            linkText.Inlines.Add(connectButton);

            return root;
        }

        public static object BuildConnectCell(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            var hyperlinkButton = new HyperlinkButton();
            // FindAncestor with AncestorType UserControl walks up to the nearest enclosing
            // UserControl and takes ConnectTcpCommand from its DataContext, not from the row item.
            hyperlinkButton.Bind(Button.CommandProperty, new ReflectionBinding
            {
                Path = "DataContext.ConnectTcpCommand",
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            hyperlinkButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());

            var contentText = new TextBlock();
            // The link text comes from the same resource key as the row link and updates when that
            // resource changes.
            contentText.Bind(TextBlock.TextProperty, contentText.GetResourceObservable("ConnectedPrinterView.Connect"));
            contentText.TextDecorations = TextDecorationCollection.Parse("None");
            hyperlinkButton.Content = contentText;

            textBlock.Inlines.Add(hyperlinkButton);

            return textBlock;
        }
    }
}
