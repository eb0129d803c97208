/*
 * Builds the connected-printer view's whole visual tree in code and binds it to the view model by
 * property name. BuildLayout first gives the view a fresh name scope and registers resource
 * factories, then lays out a five-row grid: a header, the printer picker with its disconnect
 * button, a separator, the USB/network mode radio buttons, and one content row. That row holds two
 * bordered panels, and each shows only while its radio button is checked. A loading overlay sits
 * on top of everything. Resource keys go through two helpers: BindResource tracks a resource as it
 * changes, and FindStaticResource reads a value once and throws if the key is missing.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;
using Path = Avalonia.Controls.Shapes.Path;

namespace norlenex.Editor.Views.Home
{
    public partial class ConnectedPrinterView : UserControl
    {
        /// <summary>
        /// The order matters here: resources must be registered before the FindStaticResource calls
        /// that read them, and names must be registered in nameScope before the ElementName
        /// bindings that look them up. Each control's data bindings resolve against the DataContext
        /// the view passes down to it.
        /// </summary>
        private static void BuildLayout(IServiceProvider? serviceProvider, ConnectedPrinterView view)
        {
            // Controls built in code are not named automatically the way markup controls are. This
            // scope is what the later Register calls fill and what the ElementName bindings
            // search.
            var nameScope = new NameScope();
            NameScope.SetNameScope(view, nameScope);

            var resources = (ResourceDictionary)view.Resources;
            // The text brushes of each theme variant (ControlTextBrush), which the tab theme reads.
            resources.MergedDictionaries.Add(CreateThemeResources());
            // AddDeferred stores a factory instead of a value, so each converter, selector or
            // theme is created only when its key is first looked up. For BoolEnumConverter, that
            // happens during the radio-button bindings below.
            resources.AddDeferred("MultiParamUnionConverter", _ => CreateMultiParamUnionConverter());
            resources.AddDeferred("BoolEnumConverter", _ => CreateBoolEnumConverter());
            resources.AddDeferred("MultiConditionConverter", _ => CreateMultiConditionConverter());
            resources.AddDeferred("IPrinterDisplayNameTypeMemberTemplateSelector", _ => CreatePrinterTemplateSelector());
            // These two factories capture view because they call its instance methods. The rest
            // are static, or come from TemplateBuilders.
            resources.AddDeferred("Printers.ComboBox.Style", _ => view.CreateColorComboBoxTheme());
            resources.AddDeferred("NetworkInput.TextBox.Style", _ => view.CreateTipTextBoxTheme());
            resources.AddDeferred("TabControlStyle", _ => CreateTabControlTheme());
            resources.AddDeferred("TabItemStyle", TemplateBuilders.BuildTabItemTheme);
            resources.AddDeferred("NoramalListBoxItemStyle", TemplateBuilders.BuildListBoxItemTheme);

            // rootGrid has no row or column definitions, so every child fills the same cell and
            // stacks in the order it is added. The loading overlay is added last, so it draws
            // above contentGrid.
            var rootGrid = new Grid();
            view.Content = rootGrid;

            // Rows 0–2 size to their content, row 3 is fixed at 30 pixels for the mode radio
            // buttons, and row 4 takes all remaining height. Row 4 is shared by the network and
            // driver panels.
            var contentGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,30,*")
            };
            rootGrid.Children.Add(contentGrid);
            // The binding uses contentGrid as its own source, so the path reads BlurValue from
            // whatever DataContext the grid inherits. The effect is set on contentGrid only, so
            // the loading overlay in rootGrid stays sharp while the content behind it blurs.
            var blur = new BlurEffect();
            blur.Bind(BlurEffect.RadiusProperty, new ReflectionBinding("DataContext.BlurValue") { Source = contentGrid });
            contentGrid.Effect = blur;

            // Header
            var header = new TextBlock
            {
                FontSize = 18,
                FontWeight = FontWeight.Bold
            };
            contentGrid.Children.Add(header);
            Grid.SetRow(header, 0);
            // BindResource subscribes to the resource instead of copying it, so the header text
            // follows later resource or theme changes. The anchor is the header itself, so lookup
            // starts at this control and walks its ancestors.
            BindResource(header, TextBlock.TextProperty, header, "Home.ConnectedPrinterView.Header");
            header.Theme = (ControlTheme?)FindStaticResource(view, "TextBlock.Element.Property.Panel.Header");

            // Printer selection
            var printerPanel = new StackPanel
            {
                Margin = new Thickness(0, 13, 0, 0),
                Orientation = Orientation.Horizontal
            };
            contentGrid.Children.Add(printerPanel);
            Grid.SetRow(printerPanel, 1);

            var printerLabel = new TextBlock
            {
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 14
            };
            printerPanel.Children.Add(printerLabel);
            BindResource(printerLabel, TextBlock.TextProperty, printerLabel, "Home.ConnectedPrinterView.Printer");
            printerLabel.Theme = (ControlTheme?)FindStaticResource(view, "TextBlock.Element.Property.Panel.Header");

            // The combo box lists Printers and binds SelectedItem two-way to SelectedPrinter,
            // which keeps the view model's current printer in step with the choice.
            var printerComboBox = new EasyColorComboBox
            {
                Width = 140,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14,
                MaxDropDownHeight = 500
            };
            printerPanel.Children.Add(printerComboBox);
            printerComboBox.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Printers"));
            printerComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("SelectedPrinter"));
            printerComboBox.Theme = (ControlTheme?)FindStaticResource(view, "Printers.ComboBox.Style");
            // Both templates ignore the item and the name scope they receive. The built control
            // gets its printer through the DataContext that the item presenter assigns, so
            // TemplateBuilders' bindings must be relative to one IPrinter.
            printerComboBox.ItemTemplate = new FuncDataTemplate<IPrinter>((_, _) => (Control)TemplateBuilders.BuildPrinterListItem(null));
            printerComboBox.SelectionBoxItemTemplate = new FuncDataTemplate<IPrinter>((_, _) => (Control)TemplateBuilders.BuildSelectedPrinterItem(null));

            // The button is shown only while IsDisplayDisconnect is true. The same localized
            // string serves as both its caption and its tooltip.
            var disconnectButton = new EasyColorButton
            {
                Width = 60,
                Height = 30,
                Margin = new Thickness(2, 0, 2, 0)
            };
            printerPanel.Children.Add(disconnectButton);
            disconnectButton.Bind(Button.CommandProperty, new ReflectionBinding("DisConnectCommand"));
            BindResource(disconnectButton, ContentControl.ContentProperty, disconnectButton, "ConnectedPrinterView.DisConnect");
            disconnectButton.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsDisplayDisconnect"));
            disconnectButton.Theme = (ControlTheme?)FindStaticResource(view, "Window.Cancel.Theme.Button");
            BindResource(disconnectButton, ToolTip.TipProperty, disconnectButton, "ConnectedPrinterView.DisConnect");

            // Separator
            var separator = new Rectangle
            {
                Height = 1,
                Margin = new Thickness(0, 7, 0, 10),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                StrokeThickness = 0
            };
            contentGrid.Children.Add(separator);
            Grid.SetRow(separator, 2);
            BindResource(separator, Shape.FillProperty, separator, "Separator.Foreground.LightLight");

            // Connection mode
            var modePanel = new StackPanel
            {
                Margin = new Thickness(0),
                Orientation = Orientation.Horizontal
            };
            contentGrid.Children.Add(modePanel);
            Grid.SetRow(modePanel, 3);

            var modeLabel = new Label
            {
                Height = 30,
                HorizontalAlignment = HorizontalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                FontSize = 16,
                Theme = null
            };
            modePanel.Children.Add(modeLabel);
            BindResource(modeLabel, ContentControl.ContentProperty, modeLabel, "ConnectedPrinterView.ConnectionMode");

            // Both radio buttons share the group name, so checking one unchecks the other. The
            // Name property alone does not make the button findable; the Register call that
            // follows is what lets the driver panel's ElementName binding reach it.
            var rbUsb = new EasyColorRadioButton
            {
                Name = "rbUsb",
                Margin = new Thickness(5, 5, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Content = "USB",
                FontSize = 14,
                GroupName = "ThemeColorMode"
            };
            modePanel.Children.Add(rbUsb);
            nameScope.Register("rbUsb", rbUsb);
            // IsChecked binds two-way by default, so the value flows through BoolEnumConverter
            // both ways. The parameter tells the converter which CommunicationMode value this
            // button stands for, here "USB" and below "NetworkCable".
            rbUsb.Bind(ToggleButton.IsCheckedProperty, new ReflectionBinding("CommunicationMode")
            {
                Converter = (IValueConverter?)FindStaticResource(view, "BoolEnumConverter"),
                ConverterParameter = "USB"
            });
            rbUsb.Theme = (ControlTheme?)FindStaticResource(view, "CustomRadioButtonStyle");

            var rbNetwork = new EasyColorRadioButton
            {
                Name = "rbNetwork",
                Margin = new Thickness(5, 5, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                FontSize = 14,
                GroupName = "ThemeColorMode"
            };
            modePanel.Children.Add(rbNetwork);
            nameScope.Register("rbNetwork", rbNetwork);
            BindResource(rbNetwork, ContentControl.ContentProperty, rbNetwork, "ConnectedPrinterView.Network");
            rbNetwork.Bind(ToggleButton.IsCheckedProperty, new ReflectionBinding("CommunicationMode")
            {
                Converter = (IValueConverter?)FindStaticResource(view, "BoolEnumConverter"),
                ConverterParameter = "NetworkCable"
            });
            rbNetwork.Theme = (ControlTheme?)FindStaticResource(view, "CustomRadioButtonStyle");

            // Network connection panel
            var networkBorder = new ClippedBorder
            {
                Height = 300,
                Margin = new Thickness(5),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(5)
            };
            // The skin's panel colour, as the driver panel's: its text follows the theme.
            BindResource(networkBorder, Border.BackgroundProperty, networkBorder, "ConnectedPrinterView.Border.Background");
            // networkBorder and driverBorder both sit in row 4: each follows its radio button
            // (the driver panel below follows rbUsb).
            contentGrid.Children.Add(networkBorder);
            // Visibility comes from the radio button's IsChecked, not from the view model. The
            // binding needs both the element name and the scope it is registered in. The scope is
            // held weakly, so the binding does not keep it alive by itself.
            networkBorder.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsChecked")
            {
                ElementName = "rbNetwork",
                NameScope = new WeakReference<INameScope>(nameScope),
                Mode = BindingMode.OneWay
            });
            Grid.SetRow(networkBorder, 4);

            // The network panel's inner grid has four content-sized rows and a fifth that fills
            // the rest. From top to bottom: address entry, connection message, search header,
            // separator, and the endpoint list.
            var networkGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*")
            };
            networkBorder.Child = networkGrid;

            var ipPanel = new StackPanel
            {
                Margin = new Thickness(0, 1, 0, 1),
                Orientation = Orientation.Horizontal
            };
            networkGrid.Children.Add(ipPanel);

            var ipBorder = new Border
            {
                Margin = new Thickness(2),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3)
            };
            ipPanel.Children.Add(ipBorder);
            BindResource(ipBorder, Border.BorderBrushProperty, ipBorder, "Separator.Foreground.LightLight");

            var ipAddress = new IpAddressControl
            {
                Width = 170,
                Height = 30,
                FontSize = 10
            };
            ipBorder.Child = ipAddress;
            // The address control gets its own DataContext, the IpAddressViewModel sub-object, so
            // its inner bindings resolve against that object and not against the page's view
            // model.
            ipAddress.Bind(StyledElement.DataContextProperty, new ReflectionBinding("IpAddressViewModel")
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            // IsDefault makes this button respond to Enter in its window, so typing an address and
            // pressing Enter runs ManualConnectTCPCommand.
            var connectButton = new EasyColorButton
            {
                Width = 60,
                Height = 30,
                IsDefault = true
            };
            ipPanel.Children.Add(connectButton);
            connectButton.Bind(Button.CommandProperty, new ReflectionBinding("ManualConnectTCPCommand"));
            BindResource(connectButton, ContentControl.ContentProperty, connectButton, "ConnectedPrinterView.Connect");
            connectButton.Theme = (ControlTheme?)FindStaticResource(view, "Property.Theme.Button");
            BindResource(connectButton, ToolTip.TipProperty, connectButton, "ConnectedPrinterView.Connect");

            var messagePanel = new StackPanel
            {
                Width = 300,
                Margin = new Thickness(1),
                Orientation = Orientation.Horizontal
            };
            networkGrid.Children.Add(messagePanel);
            Grid.SetRow(messagePanel, 1);
            // The message row appears only while IsDisplayConnectMsg is true. When hidden it takes
            // no space, because its Auto row collapses.
            messagePanel.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsDisplayConnectMsg"));

            var tipLabel1 = new Label
            {
                Name = "TipLabel1",
                Width = 180,
                Margin = new Thickness(25, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Foreground = new ImmutableSolidColorBrush(0xFF999999),
                Theme = null
            };
            messagePanel.Children.Add(tipLabel1);
            nameScope.Register("TipLabel1", tipLabel1);
            // The label text joins two values from CurrentPrintInfo through
            // MultiParamUnionConverter. Whenever either the printer name or the IP address
            // changes, the converter runs again with both current values.
            tipLabel1.Bind(ContentControl.ContentProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter?)FindStaticResource(view, "MultiParamUnionConverter"),
                Bindings =
                {
                    new ReflectionBinding("CurrentPrintInfo.PrinterName"),
                    new ReflectionBinding("CurrentPrintInfo.IpAddress")
                }
            });

            var tipLabel2 = new Label
            {
                Name = "TipLabel2",
                Width = 150,
                HorizontalAlignment = HorizontalAlignment.Right,
                Foreground = new ImmutableSolidColorBrush(0xFF999999),
                Theme = null
            };
            messagePanel.Children.Add(tipLabel2);
            nameScope.Register("TipLabel2", tipLabel2);
            tipLabel2.Bind(ContentControl.ContentProperty, new ReflectionBinding("CurrentPrintInfo.PrinterStateName"));

            // The DockPanel lets the title take the left side while the refresh button aligns
            // right in the same row. Neither child sets a Dock value, so both use the panel's
            // default docking.
            var searchPanel = new DockPanel
            {
                Margin = new Thickness(5)
            };
            networkGrid.Children.Add(searchPanel);
            Grid.SetRow(searchPanel, 2);

            var searchTitle = new TextBlock
            {
                FontSize = 14
            };
            searchPanel.Children.Add(searchTitle);
            BindResource(searchTitle, TextBlock.TextProperty, searchTitle, "ConnectedPrinterView.SearchHistory");

            var refreshButton = new EasyColorButton
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            searchPanel.Children.Add(refreshButton);
            refreshButton.Bind(Button.CommandProperty, new ReflectionBinding("RefreshCommand"));
            refreshButton.Theme = (ControlTheme?)FindStaticResource(view, "Home.Options.Toolbar.Button.Style");
            BindResource(refreshButton, ToolTip.TipProperty, refreshButton, "Home.Option.Toolbar.Refresh");

            var refreshContent = new StackPanel
            {
                Margin = new Thickness(3, 0, 3, 0),
                Orientation = Orientation.Horizontal
            };
            refreshButton.Content = refreshContent;

            var refreshIcon = new Path
            {
                Data = (Geometry?)FindStaticResource(view, "Geometrys.Icons.Home.Options.Refresh"),
                Theme = (ControlTheme?)FindStaticResource(view, "Home.Options.Toolbar.Button.Path.Style")
            };
            refreshContent.Children.Add(refreshIcon);

            var listSeparator = new Rectangle
            {
                Height = 1,
                Margin = new Thickness(0, 3, 0, 3),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                StrokeThickness = 0
            };
            networkGrid.Children.Add(listSeparator);
            Grid.SetRow(listSeparator, 3);
            BindResource(listSeparator, Shape.FillProperty, listSeparator, "Separator.Foreground.LightLight");

            // Both the border and the list use 0x00FFFFFF, which is white with zero alpha and
            // therefore fully transparent. The rows' alternating backgrounds below are what
            // actually show.
            var listBorder = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFF),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(0)
            };
            networkGrid.Children.Add(listBorder);
            Grid.SetRow(listBorder, 4);

            var endPointList = new ListBox
            {
                Margin = new Thickness(2),
                BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFF),
                BorderThickness = new Thickness(0)
            };
            listBorder.Child = endPointList;
            endPointList.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("OnlineEndPoints"));
            // NthChild(step, offset) matches items at positions step·n + offset, counted from 1.
            // So (2,0) styles the 2nd, 4th, 6th… items light grey, and (2,1) below styles the 1st,
            // 3rd, 5th… items white, giving striped rows.
            endPointList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().NthChild(2, 0))
            {
                Setters = { new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFF7F9FA)) }
            });
            endPointList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().NthChild(2, 1))
            {
                Setters = { new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)) }
            });
            // Each row ignores the item passed to the template and binds through its DataContext,
            // as the printer templates above do.
            endPointList.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)TemplateBuilders.BuildEndPointRow(null));

            // The canvas shares row 2 with searchPanel and starts hidden. A Canvas places its
            // children by absolute offsets instead of stretching them, so the tab control keeps
            // its fixed 250×250 size.
            var tabCanvas = new Canvas
            {
                Margin = new Thickness(0),
                IsVisible = false
            };
            networkGrid.Children.Add(tabCanvas);
            Grid.SetRow(tabCanvas, 2);

            var endPointTabs = new TabControl
            {
                Width = 250,
                Height = 250,
                Margin = new Thickness(5),
                Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                BorderBrush = new ImmutableSolidColorBrush(0xFF808080),
                BorderThickness = new Thickness(1)
            };
            tabCanvas.Children.Add(endPointTabs);
            endPointTabs.Theme = (ControlTheme?)FindStaticResource(view, "TabControlStyle");

            var onlineTab = new TabItem
            {
                Height = 30,
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            endPointTabs.Items.Add(onlineTab);
            BindResource(onlineTab, HeaderedContentControl.HeaderProperty, onlineTab, "ConnectedPrinterView.SearchHistory");
            onlineTab.Theme = (ControlTheme?)FindStaticResource(view, "TabItemStyle");

            var onlineScroll = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden
            };
            onlineTab.Content = onlineScroll;

            // This grid defines its own columns (AutoGenerateColumns is off), is read-only, and
            // lets users resize columns. It reads the same OnlineEndPoints collection as the
            // ListBox above.
            var onlineGrid = new DataGrid
            {
                AutoGenerateColumns = false,
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                BorderThickness = new Thickness(0),
                CanUserResizeColumns = true,
                IsReadOnly = true
            };
            onlineScroll.Content = onlineGrid;
            Grid.SetRow(onlineGrid, 1);
            onlineGrid.Bind(DataGrid.ItemsSourceProperty, new ReflectionBinding("OnlineEndPoints"));
            onlineGrid.Theme = (ControlTheme?)FindStaticResource(view, "DateGridStyle");

            var onlineNameColumn = new DataGridTextColumn
            {
                Width = new DataGridLength(100),
                Binding = new ReflectionBinding("PrinterName")
            };
            // A DataGridColumn cannot look up resources itself, so onlineGrid is passed as the
            // anchor. The header text then comes from the grid's resource lookup.
            BindResource(onlineNameColumn, DataGridColumn.HeaderProperty, onlineGrid, "ConnectedPrinterView.PrinterName");
            onlineGrid.Columns.Add(onlineNameColumn);

            var onlineIpColumn = new DataGridTextColumn
            {
                Width = new DataGridLength(100),
                Binding = new ReflectionBinding("IpAddress"),
                FontWeight = FontWeight.Normal
            };
            BindResource(onlineIpColumn, DataGridColumn.HeaderProperty, onlineGrid, "ConnectedPrinterView.IPAddress");
            onlineGrid.Columns.Add(onlineIpColumn);

            var onlineOperateColumn = new DataGridTemplateColumn
            {
                Width = new DataGridLength(50)
            };
            BindResource(onlineOperateColumn, DataGridColumn.HeaderProperty, onlineGrid, "ConnectedPrinterView.Operate");
            // The third column shows the control from TemplateBuilders.BuildConnectCell for each
            // endpoint row, with the row's item as its DataContext.
            onlineOperateColumn.CellTemplate = new FuncDataTemplate<object>((_, _) => (Control)TemplateBuilders.BuildConnectCell(null));
            onlineGrid.Columns.Add(onlineOperateColumn);

            // The history tab starts hidden but still holds a complete grid bound to
            // HistorylineEndPoints. It uses fixed Chinese headers instead of resource keys, so its
            // text does not follow the localized resources.
            var historyTab = new TabItem
            {
                Height = 30,
                Cursor = new Cursor(StandardCursorType.Hand),
                Header = "历史连接",
                IsVisible = false
            };
            endPointTabs.Items.Add(historyTab);
            historyTab.Theme = (ControlTheme?)FindStaticResource(view, "TabItemStyle");

            var historyGrid = new DataGrid
            {
                AutoGenerateColumns = false,
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                BorderThickness = new Thickness(0),
                CanUserResizeColumns = false,
                IsReadOnly = true
            };
            historyTab.Content = historyGrid;
            Grid.SetRow(historyGrid, 1);
            historyGrid.Bind(DataGrid.ItemsSourceProperty, new ReflectionBinding("HistorylineEndPoints"));
            historyGrid.Theme = (ControlTheme?)FindStaticResource(view, "DateGridStyle");

            historyGrid.Columns.Add(new DataGridTextColumn
            {
                Width = new DataGridLength(60),
                Binding = new ReflectionBinding("PrinterName"),
                Header = "名称"
            });
            historyGrid.Columns.Add(new DataGridTextColumn
            {
                Width = new DataGridLength(60),
                Binding = new ReflectionBinding("PrinterStateName"),
                FontWeight = FontWeight.Normal,
                Header = "当前状态"
            });
            // A 1-star width takes whatever is left after the two 60-pixel columns. For example,
            // in a 236-pixel-wide grid this column gets 116 pixels.
            historyGrid.Columns.Add(new DataGridTemplateColumn
            {
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                Header = "操作",
                CellTemplate = new FuncDataTemplate<object>((_, _) => BuildConnectionLinks())
            });

            endPointTabs.Items.Add(new TabItem { IsVisible = false });

            var canvasRefreshButton = new EasyColorButton();
            tabCanvas.Children.Add(canvasRefreshButton);
            // The button sits 12 pixels below the canvas's top edge and 10 pixels in from its
            // right edge, measured to the button's own right side.
            Canvas.SetTop(canvasRefreshButton, 12);
            Canvas.SetRight(canvasRefreshButton, 10);
            canvasRefreshButton.Bind(Button.CommandProperty, new ReflectionBinding("RefreshCommand"));
            canvasRefreshButton.Theme = (ControlTheme?)FindStaticResource(view, "Home.Options.Toolbar.Button.Style");
            BindResource(canvasRefreshButton, ToolTip.TipProperty, canvasRefreshButton, "Home.Option.Toolbar.Refresh");

            var canvasRefreshContent = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            canvasRefreshButton.Content = canvasRefreshContent;

            canvasRefreshContent.Children.Add(new Path
            {
                Data = (Geometry?)FindStaticResource(view, "Geometrys.Icons.Home.Options.Refresh"),
                Theme = (ControlTheme?)FindStaticResource(view, "Home.Options.Toolbar.Button.Path.Style")
            });

            var canvasRefreshText = new TextBlock
            {
                Margin = new Thickness(5, 0, 0, 0)
            };
            canvasRefreshContent.Children.Add(canvasRefreshText);
            BindResource(canvasRefreshText, TextBlock.TextProperty, canvasRefreshText, "Home.Option.Toolbar.Refresh");
            canvasRefreshText.Theme = (ControlTheme?)FindStaticResource(view, "Home.Options.Toolbar.Button.TextBlock.Style");

            // USB driver download panel
            var driverBorder = new ClippedBorder
            {
                Margin = new Thickness(0, 30, 0, 0),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(10)
            };
            contentGrid.Children.Add(driverBorder);
            Grid.SetRow(driverBorder, 4);
            BindResource(driverBorder, Border.BackgroundProperty, driverBorder, "ConnectedPrinterView.Border.Background");
            driverBorder.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsChecked")
            {
                ElementName = "rbUsb",
                NameScope = new WeakReference<INameScope>(nameScope),
                Mode = BindingMode.OneWay
            });

            // The two star columns split the width in the ratio 223:77. A 400-pixel-wide grid
            // gives about 297 and 103 pixels. Both children below span both columns, so the split
            // only matters for how they align.
            var driverGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("223*,77*"),
                RowDefinitions = new RowDefinitions("Auto,Auto")
            };
            driverBorder.Child = driverGrid;

            var driverImage = new Image
            {
                Width = 240,
                Height = 171,
                Margin = new Thickness(30, 0, 30, 0),
                Source = (IImage?)FindStaticResource(view, "Images.Home.ConnectedPrinterView.DriverDownload"),
                Stretch = Stretch.Uniform
            };
            driverGrid.Children.Add(driverImage);
            Grid.SetRow(driverImage, 0);
            Grid.SetColumnSpan(driverImage, 2);

            var driverButton = new EasyColorButton
            {
                Margin = new Thickness(80, 5, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            driverGrid.Children.Add(driverButton);
            Grid.SetRow(driverButton, 1);
            Grid.SetColumnSpan(driverButton, 2);
            driverButton.Bind(Button.CommandProperty, new ReflectionBinding("DownloadDriverCommand"));
            BindResource(driverButton, ContentControl.ContentProperty, driverButton, "Home.ConnectedPrinterView.DriverDownload");
            BindResource(driverButton, ToolTip.TipProperty, driverButton, "Home.ConnectedPrinterView.DriverDownload");
            // The driver button's visibility combines three flags through MultiConditionConverter.
            // The third flag is read one-way from the shared AppViewModel.Instance instead of the
            // view's DataContext, so it does not depend on this page's view model.
            driverButton.Bind(Visual.IsVisibleProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter?)FindStaticResource(view, "MultiConditionConverter"),
                Bindings =
                {
                    new ReflectionBinding("IsDriverPrinter"),
                    new ReflectionBinding("IsNorlenexPrinter"),
                    new ReflectionBinding("AppInfo.IsPutys")
                    {
                        Mode = BindingMode.OneWay,
                        Source = AppViewModel.Instance
                    }
                }
            });
            // The theme is built from a base button theme (BasedOn) and adds sizes, a pill-shaped
            // 20-pixel corner radius and padding. A binding outranks a theme setter, so the
            // IsVisible false setter takes effect only while the MultiBinding above provides no
            // value.
            driverButton.Theme = new ControlTheme(typeof(EasyColorButton))
            {
                BasedOn = (ControlTheme?)FindStaticResource(view, "Panel.Translucent.Theme.Button"),
                Setters =
                {
                    new Setter(Layoutable.HeightProperty, 40d),
                    new Setter(Layoutable.MinWidthProperty, 140d),
                    new Setter(Layoutable.MaxWidthProperty, 240d),
                    new Setter(EasyColorButton.CornerRadiusProperty, new CornerRadius(20)),
                    new Setter(TemplatedControl.FontSizeProperty, 14d),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(5, 0, 5, 0)),
                    new Setter(Visual.IsVisibleProperty, false)
                }
            };

            // Loading overlay
            var loadingMask = new Border
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFF)
            };
            rootGrid.Children.Add(loadingMask);
            loadingMask.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsShowLoading"));

            // The spinner and the mask share the IsShowLoading binding, so they appear and
            // disappear together. Its message is a localized resource that follows theme and
            // resource changes.
            var loading = new Loading
            {
                Width = 60
            };
            rootGrid.Children.Add(loading);
            loading.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsShowLoading"));
            BindResource(loading, Loading.MessageProperty, loading, "Home.ConnectedPrinterView.Connecting");

            // Complete marks the scope as fully registered. Any name registered after this point
            // is not part of the set that the ElementName bindings were built against.
            nameScope.Complete();
        }

        /// <summary>
        /// Binding to GetResourceObservable gives the same live updates as a dynamic resource: the
        /// observable pushes a new value whenever the key resolves to something else, for example
        /// after a theme switch. The anchor can differ from the target when the target cannot look
        /// up resources itself, as with the DataGrid column headers.
        /// </summary>
        private static void BindResource(AvaloniaObject target, AvaloniaProperty property, IResourceHost anchor, object key)
        {
            target.Bind(property, anchor.GetResourceObservable(key));
        }

        /// <summary>
        /// Returns the value found at call time and does not track later changes. A key that exists
        /// but holds null returns null, and the caller's cast passes it on. A key that is found
        /// nowhere throws KeyNotFoundException, which aborts the whole layout build.
        /// </summary>
        private static object? FindStaticResource(ConnectedPrinterView view, object key)
        {
            // The view's lookup covers its own dictionaries, including the deferred ones
            // registered above, plus its ancestors. While the view has no parent yet, the
            // application fallback that follows is what reaches application-wide resources.
            if (view.TryFindResource(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.TryFindResource(key, out value))
                return value;
            throw new KeyNotFoundException($"Static resource '{key}' not found.");
        }
    }
}
