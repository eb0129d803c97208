/*
 * Builds the external-data section of the text property panel entirely in code: a file name box
 * with an import button, a column picker with a print-header option, record navigation around a
 * page number entry, and an optional record range. BuildExternalDataPanel creates every control
 * and wires it through bindings rather than event handlers. The content stack takes its
 * DataContext from the nearest TabControl ancestor, so paths such as "OwnerDocument.PageCount"
 * resolve against that tab control's data context. CreatePageButton builds the four navigation
 * buttons, each sending a string parameter to OwnerDocument.EditCommand. BindResource ties
 * brushes, themes, icons and texts to resource keys.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Norlenex;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Languages;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;
using ShapePath = Avalonia.Controls.Shapes.Path;

namespace norlenex.Editor
{
    public partial class TextPropertyView : UserControl
    {
        /// <summary>
        /// Each call creates a fresh, unparented control tree, so the result can be placed in only
        /// one parent; nothing is cached between calls.
        /// </summary>
        private static Control BuildExternalDataPanel()
        {
            // The corner radius of 5,0,5,5 rounds every corner except the top-right one, and
            // ClippedBorder is used as the outer frame returned to the caller.
            var root = new ClippedBorder
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(5, 0, 5, 5)
            };

            var content = new StackPanel
            {
                Background = Brushes.Transparent,
                Orientation = Orientation.Vertical
            };
            // Until the panel sits under a TabControl in the visual tree, the ancestor lookup
            // finds nothing and the data bindings below have no source to read from.
            content.Bind(StyledElement.DataContextProperty, new ReflectionBinding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TabControl) }
            });
            root.Child = content;

            // Data file name and import button
            var fileGrid = new Grid
            {
                Height = 27,
                Margin = new Thickness(8, 11, 8, 0)
            };
            // The star column lets the file name box take all remaining width, while the Auto
            // column is only as wide as the import button.
            fileGrid.ColumnDefinitions.Add(new ColumnDefinition());
            fileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Read-only, so the box only displays the document's external data file name and
            // cannot be edited here.
            var fileNameBox = new LongTextBox
            {
                Height = 32,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Center,
                FontSize = 12,
                IsReadOnly = true
            };
            BindResource(fileNameBox, TemplatedControl.BackgroundProperty, "Input.Background.LightLight");
            fileNameBox.Bind(TextBox.TextProperty, new ReflectionBinding("OwnerDocument.ExternalDataFileName"));
            fileNameBox.TextAlignment = TextAlignment.Left;
            fileGrid.Children.Add(fileNameBox);

            // The command is a static ImportCommand with no parameter, unlike the navigation
            // buttons, which bind their command through the data context.
            var importButton = new EasyColorButton
            {
                Width = 60,
                Height = 27,
                Margin = new Thickness(5, 0, 0, 0),
                Command = ViewModels.Navigates.Commands.ImportCommand
            };
            Grid.SetColumn(importButton, 1);
            BindResource(importButton, ContentControl.ContentProperty, "ExternalData.Import");
            importButton.CornerRadius = new CornerRadius(5);
            importButton.FontSize = 12;
            BindResource(importButton, StyledElement.ThemeProperty, "Panel.Theme.Button");
            // The tooltip uses the same resource key as the button's content, so both show the
            // same text.
            BindResource(importButton, ToolTip.TipProperty, "ExternalData.Import");
            fileGrid.Children.Add(importButton);

            content.Children.Add(fileGrid);

            // Column caption and header option
            var columnHeaderPanel = new StackPanel
            {
                Margin = new Thickness(8, 6, 8, 0),
                Orientation = Orientation.Horizontal
            };

            var columnCaption = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 12
            };
            BindResource(columnCaption, TextBlock.TextProperty, "DataBinding.ExternalData.ColumnName");
            BindResource(columnCaption, StyledElement.ThemeProperty, "TextBlock.Element.Property.Panel.Desc");
            columnHeaderPanel.Children.Add(columnCaption);

            // The 120 left margin sets the gap between the checkbox and the column caption in the
            // horizontal stack.
            var printHeaderCheckBox = new CheckBox
            {
                Margin = new Thickness(120, 3, 0, 3)
            };
            BindResource(printHeaderCheckBox, ContentControl.ContentProperty, "DataBinding.ExternalData.PrintColumnName");
            // This path is read from the tab control's data context itself, not from
            // OwnerDocument, and each toggle is written back at once.
            printHeaderCheckBox.Bind(ToggleButton.IsCheckedProperty, new ReflectionBinding("IsPrintColumnHeader")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            columnHeaderPanel.Children.Add(printHeaderCheckBox);

            content.Children.Add(columnHeaderPanel);

            // Column selection
            var columnComboBox = new EasyColorComboBox
            {
                Height = 27,
                Margin = new Thickness(8, 2, 8, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(columnComboBox, TemplatedControl.BackgroundProperty, "Input.Background");
            // The choices come from OwnerDocument.ColumnNames, but the selection is written to
            // DataBindingColumnName on the data context itself, so the two paths live on different
            // objects.
            columnComboBox.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("OwnerDocument.ColumnNames"));
            columnComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("DataBindingColumnName")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            BindResource(columnComboBox, StyledElement.ThemeProperty, "TextElement.ExternalData.ColumnName.ComboBox");
            content.Children.Add(columnComboBox);

            // Record navigation
            var navigationPanel = new StackPanel
            {
                Margin = new Thickness(8, 11, 8, 7),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal
            };

            // Controls are added left to right: first, previous, the page box, next, last; each
            // button differs only in margin, command parameter, theme, icon and icon sizing.
            navigationPanel.Children.Add(CreatePageButton(
                new Thickness(0), "PageNumber.Start",
                "TextElement.ExternalData.FirstItemButtonStyle",
                "Geometrys.Icons.TextElement.Property.ExternalData.First", false));

            // Previous and next pass true, so their icons get a fixed 20 by 15 size; first and
            // last leave the icon size to layout.
            navigationPanel.Children.Add(CreatePageButton(
                new Thickness(15, 0, 0, 0), "PageNumber-",
                "TextElement.ExternalData.PreviousItemButtonStyle",
                "Geometrys.Icons.TextElement.Property.ExternalData.Previous", true));

            // The width limits of 53 to 90 keep the "page / count" box from collapsing or growing
            // too wide for large page counts.
            var pageBorder = new ClippedBorder
            {
                Height = 23,
                MinWidth = 53,
                MaxWidth = 90,
                Margin = new Thickness(15, 0, 15, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(pageBorder, Border.BackgroundProperty, "Panel.Background.LightLight");
            BindResource(pageBorder, Border.BorderBrushProperty, "Panel.Background.LightLight");
            pageBorder.BorderThickness = new Thickness(0);
            pageBorder.CornerRadius = new CornerRadius(2);

            var pagePanel = new StackPanel
            {
                Margin = new Thickness(5, 0, 5, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal
            };
            pageBorder.Child = pagePanel;

            // Min 1, default 1 and a max bound to OwnerDocument.PageCount give the entry a range
            // of 1 to PageCount; for a 12-page document that is 1 to 12.
            var pageNumberBox = new NullableDecimalTextBox
            {
                MinWidth = 5,
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0)
            };
            BindResource(pageNumberBox, TextBox.CaretBrushProperty, "TextBoxBase.CaretBrush.Background");
            pageNumberBox.DefaultValue = 1d;
            pageNumberBox.FontSize = 12;
            pageNumberBox.MaxDigitsCount = 0;
            pageNumberBox.Bind(NullableDecimalTextBox.MaxValueProperty, new ReflectionBinding("OwnerDocument.PageCount"));
            pageNumberBox.MinValue = 1d;
            // With an Explicit trigger, typing does not write OwnerDocument.PageNumber on each
            // keystroke; the source is updated only when the binding is explicitly told to.
            pageNumberBox.Bind(TextBox.TextProperty, new ReflectionBinding("OwnerDocument.PageNumber")
            {
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                Mode = BindingMode.TwoWay
            });
            pagePanel.Children.Add(pageNumberBox);

            // Separator between the current page and the page count, so the box reads like "3 /
            // 12".
            pagePanel.Children.Add(new TextBlock
            {
                Margin = new Thickness(1, 0, 3, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                Text = "/",
                TextAlignment = TextAlignment.Center
            });

            var pageCountText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12
            };
            // Shows the same OwnerDocument.PageCount value that caps the page number entry.
            pageCountText.Bind(TextBlock.TextProperty, new ReflectionBinding("OwnerDocument.PageCount"));
            pageCountText.TextAlignment = TextAlignment.Center;
            pagePanel.Children.Add(pageCountText);

            navigationPanel.Children.Add(pageBorder);

            // The 15 right margin spaces next from last, mirroring the 15 left margin that spaces
            // previous from first.
            navigationPanel.Children.Add(CreatePageButton(
                new Thickness(0, 0, 15, 0), "PageNumber+",
                "TextElement.ExternalData.NextItemButtonStyle",
                "Geometrys.Icons.TextElement.Property.ExternalData.Next", true));

            navigationPanel.Children.Add(CreatePageButton(
                new Thickness(0), "PageNumber.End",
                "TextElement.ExternalData.LastItemButtonStyle",
                "Geometrys.Icons.TextElement.Property.ExternalData.Last", false));

            content.Children.Add(navigationPanel);

            // Record range
            var rangeGrid = new Grid
            {
                Margin = new Thickness(8, 0, 8, 7)
            };
            // The whole range section is shown only while OwnerDocument.ShowChooseRange is true.
            rangeGrid.Bind(Visual.IsVisibleProperty, new ReflectionBinding("OwnerDocument.ShowChooseRange"));
            // Two equal star columns hold the start and end boxes, separated by a fixed 18-pixel
            // gap column; row 0 holds the caption and row 1 the boxes.
            rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18, GridUnitType.Pixel) });
            rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var rangeCaption = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12
            };
            Grid.SetRow(rangeCaption, 0);
            Grid.SetColumn(rangeCaption, 0);
            // Spanning all three columns lets the caption run above both boxes and the gap.
            Grid.SetColumnSpan(rangeCaption, 3);
            BindResource(rangeCaption, TextBlock.TextProperty, "DataBinding.ExternalData.ChooseRowRange");
            BindResource(rangeCaption, StyledElement.ThemeProperty, "TextBlock.Element.Property.Panel.Desc");
            rangeGrid.Children.Add(rangeCaption);

            var rangeStartBox = new NullableDecimalBox
            {
                Height = 27,
                Margin = new Thickness(0, 2, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(rangeStartBox, 1);
            // The start box's DefaultValue is the constant 1, while the end box's DefaultValue
            // follows PageCount; for a 12-page document these are 1 and 12.
            rangeStartBox.DefaultValue = 1d;
            rangeStartBox.FontSize = 12;
            rangeStartBox.Increment = 1d;
            rangeStartBox.MaxDigitsCount = 1;
            // The max is only read from PageCount, never written back, so both range boxes share
            // the limits 1 and PageCount.
            rangeStartBox.Bind(NullableDecimalBox.MaxValueProperty, new ReflectionBinding("OwnerDocument.PageCount")
            {
                Mode = BindingMode.OneWay
            });
            rangeStartBox.MinValue = 1d;
            // Unlike the page number entry, each change here is written to
            // OwnerDocument.PageStartNumber immediately.
            rangeStartBox.Bind(NullableDecimalBox.ValueProperty, new ReflectionBinding("OwnerDocument.PageStartNumber")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            rangeGrid.Children.Add(rangeStartBox);

            var rangeEndBox = new NullableDecimalBox
            {
                Height = 27,
                Margin = new Thickness(0, 2, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(rangeEndBox, 1);
            Grid.SetColumn(rangeEndBox, 2);
            // Bound rather than fixed, so the end box's DefaultValue tracks PageCount whenever the
            // page count changes.
            rangeEndBox.Bind(NullableDecimalBox.DefaultValueProperty, new ReflectionBinding("OwnerDocument.PageCount"));
            rangeEndBox.FontSize = 12;
            rangeEndBox.Increment = 1d;
            rangeEndBox.MaxDigitsCount = 1;
            rangeEndBox.Bind(NullableDecimalBox.MaxValueProperty, new ReflectionBinding("OwnerDocument.PageCount")
            {
                Mode = BindingMode.OneWay
            });
            rangeEndBox.MinValue = 1d;
            // Each change is written straight to OwnerDocument.PageEndNumber, just as the start
            // box writes PageStartNumber.
            rangeEndBox.Bind(NullableDecimalBox.ValueProperty, new ReflectionBinding("OwnerDocument.PageEndNumber")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            rangeGrid.Children.Add(rangeEndBox);

            content.Children.Add(rangeGrid);

            // The caller receives the outer border, not the content stack; the stack carries the
            // DataContext binding.
            return root;
        }

        /// <summary>
        /// Builds one navigation button; the buttons differ only by the parameters passed, and the
        /// command binding assumes the button inherits the DataContext of the content stack.
        /// </summary>
        private static EasyColorButton CreatePageButton(Thickness margin, string commandParameter, string themeKey, string iconKey, bool fixedIconSize)
        {
            var button = new EasyColorButton
            {
                Width = 20,
                Height = 15,
                Margin = margin
            };
            // The command comes from the document through the inherited data context, so one
            // command handles all four buttons.
            button.Bind(Button.CommandProperty, new ReflectionBinding("OwnerDocument.EditCommand"));
            // The parameter string, such as "PageNumber+" or "PageNumber.End", tells the shared
            // command which navigation step to take.
            button.CommandParameter = commandParameter;
            button.Cursor = new Cursor(StandardCursorType.Hand);
            button.FontSize = 12;
            BindResource(button, StyledElement.ThemeProperty, themeKey);

            // The icon is placed inside a Grid, and that Grid becomes the button's content.
            var iconHost = new Grid();
            button.Content = iconHost;

            var icon = new ShapePath
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // When fixedIconSize is true the icon gets the same 20 by 15 size as the button;
            // otherwise its size comes from layout.
            if (fixedIconSize)
            {
                icon.Width = 20;
                icon.Height = 15;
            }
            BindResource(icon, ShapePath.DataProperty, iconKey);
            // The icon fill follows the button's Foreground, so the icon color changes with the
            // button's theme states.
            icon.Bind(Shape.FillProperty, new ReflectionBinding("Foreground")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(EasyColorButton) },
                Mode = BindingMode.OneWay
            });
            // Uniform stretch scales the path while keeping its aspect ratio, and the zero stroke
            // means only the fill is drawn.
            icon.Stretch = Stretch.Uniform;
            icon.StrokeThickness = 0;
            iconHost.Children.Add(icon);

            return button;
        }

        /// <summary>
        /// GetResourceObservable looks the key up from the control's position in the resource tree
        /// and pushes a new value whenever that resource changes, so themes, brushes and texts
        /// follow resource updates without rebuilding the panel.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string key)
        {
            control.Bind(property, control.GetResourceObservable(key));
        }
    }
}
