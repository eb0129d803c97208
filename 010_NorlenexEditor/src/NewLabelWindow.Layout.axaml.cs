/*
 * Builds the new-label window's visual tree in code. A header row holds the printer series image,
 * the series combo box and the Cancel/OK buttons. Below it, a tab control has a blank-label tab (a
 * preview plus a settings panel bound to CurrentView) and a template tab (a classification list, a
 * paged template list with an empty state and a scroll-to-top overlay), with a search box on top.
 * Bindings without a Source read the DataContext, while IsCreate is read from the window itself to
 * switch the OK text and enable the series combo box.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Svg.Skia;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using System;
using System.Linq;
using norlenex.Editor.Views.Options.Controls;
using Norlenex.WebApi.Model;
using Norlenex.Document.Views.Controls;
using System.ComponentModel;
using norlenex.Editor.ViewModels.Options;
using norlenex.Editor.Views.Options;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor
{
    public partial class NewLabelWindow : SimpleWindow
    {
        /// <summary>
        /// Each field below is assigned once in InitializeComponent and registered in the name
        /// scope under the same name.
        /// </summary>
        internal EasyColorComboBox PrinterSeriesComboBox;
        internal EasyColorButton CancelButton;
        internal EasyColorButton OKButton;
        internal TabControl NewLabelTab;
        internal TabItem TabItemNew;
        internal TextBlock Header;
        internal Grid contentGrid;
        internal ContentControl SettingPanel;
        internal TabItem TabItemTemplate;
        internal TextBlock ItemHeader;
        internal ListBox itemsContainer;
        internal Grid itemsScrollToTopPanel;
        internal TextBlock itemsScrollToTopTransfer;
        internal SearchTextBox txtSearch;

        /// <summary>
        /// Builds the whole tree in code. Named elements are registered in the name scope so that
        /// lookups by name resolve; bindings to the window and contentGrid name them as their source (a
        /// control not yet in the window has no name scope for ElementName).
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            Name = "_this";
            nameScope.Register("_this", this);

            Width = 870;
            Height = 784;
            MinWidth = 870;
            MinHeight = 300;
            BindResource(this, BackgroundProperty, "Panel.Background.LightLight");
            BindResource(this, BorderBrushProperty, "Panel.Background.LightLight");
            CanResize = false;
            BindResource(this, CloseButtonStyleProperty, "NewLabel.EasyColorCloseButtonStyle");
            BindResource(this, ForegroundProperty, "Panel.Header.Foreground");
            BindResource(this, IconGeometryProperty, "Geometrys.Icons.Window.NewLable");

            var resources = new ResourceDictionary();
            // The factories read other resources through a XAML service provider, which a
            // dictionary built in code does not hand them: they get a root one (the application's
            // resources).
            var xamlServices = Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null);
            resources.AddDeferred("SolidColorBrushToColorConverter", _ => NewLabelWindowResources.CreateBrushToColorConverter(xamlServices));
            resources.AddDeferred("SelectedTableItem.Background", _ => NewLabelWindowResources.CreateLightBrush(xamlServices));
            resources.AddDeferred("PrinterSeriesViewModelNameTypeMemberTemplateSelector", _ => NewLabelWindowResources.CreatePrinterSeriesTemplateSelector(xamlServices));
            resources.AddDeferred("TextBlock.PrinterModel.Tip", _ => NewLabelWindowResources.CreateDescTextTheme(xamlServices));
            resources.AddDeferred("class.header.textblock", _ => NewLabelWindowResources.CreateHeaderTextTheme(xamlServices));
            resources.AddDeferred("PrinterNamesJoinToStringConverter", _ => NewLabelWindowResources.CreatePrinterNamesConverter(xamlServices));
            resources.AddDeferred("ReverseBoolToVisibilityConverter", _ => NewLabelWindowResources.CreateReverseBoolConverter(xamlServices));
            resources.AddDeferred("TitleBrush", _ => NewLabelWindowResources.CreateAccentBrush(xamlServices));
            resources.AddDeferred("NewLabelTabControlCapsuleSolid", _ => NewLabelWindowResources.CreateTabControlTheme(xamlServices));
            resources.AddDeferred("NewLabel.Options.Pager.Button.Style", _ => NewLabelWindowResources.CreateColorButtonTheme(xamlServices));
            Resources = resources;

            var rootGrid = new Grid
            {
                Margin = new Thickness(0, 78, 0, 0),
                RowDefinitions = new RowDefinitions("130,*,Auto")
            };
            Content = rootGrid;

            // Header: printer series image, series selection and the confirm buttons
            var headerGrid = new Grid { Margin = new Thickness(63, 0, 60, 0) };
            Grid.SetRow(headerGrid, 0);
            rootGrid.Children.Add(headerGrid);

            var headerColumns = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,251") };
            headerGrid.Children.Add(headerColumns);

            var imageHost = new Grid();
            Grid.SetColumn(imageHost, 0);
            headerColumns.Children.Add(imageHost);

            var imageBorder = new ClippedBorder
            {
                Width = 108,
                Height = 108,
                Margin = new Thickness(0, 0, 23, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(5)
            };
            BindResource(imageBorder, Border.BackgroundProperty, "Panel.Background.Light");
            imageBorder.Bind(Visual.IsVisibleProperty, new ReflectionBinding("AppInfo.IsShowPrintSeriesImage")
            {
                Source = AppViewModel.Instance,
                Mode = BindingMode.OneWay
            });
            var seriesImage = new Image
            {
                Margin = new Thickness(0),
                Stretch = Stretch.Uniform
            };
            seriesImage.Bind(Image.SourceProperty, new ReflectionBinding("Icon"));
            imageBorder.Child = seriesImage;
            imageHost.Children.Add(imageBorder);

            var printerHost = new Grid
            {
                Margin = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(printerHost, 1);
            headerColumns.Children.Add(printerHost);

            var printerGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto") };
            printerHost.Children.Add(printerGrid);

            var printersTitle = new TextBlock
            {
                Margin = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.Bold,
                Theme = this.FindResource("TextBlock.Element.Property.Panel.Header") as ControlTheme
            };
            Grid.SetRow(printersTitle, 0);
            BindResource(printersTitle, TextBlock.TextProperty, "PrintSettingView.Printers");
            printerGrid.Children.Add(printersTitle);

            PrinterSeriesComboBox = new EasyColorComboBox
            {
                Name = "PrinterSeriesComboBox",
                Margin = new Thickness(0, 14, 25, 0),
                ItemsSource = AppViewModel.PrinterSeriesVMList,
                Theme = this.FindResource("Element.Property.ComboBox") as ControlTheme,
                ItemTemplate = new FuncDataTemplate<PrinterSeriesViewModel>((_, _) => (Control)NewLabelWindowResources.CreateNameGridTemplate(xamlServices)),
                SelectionBoxItemTemplate = new FuncDataTemplate<PrinterSeriesViewModel>((_, _) => (Control)NewLabelWindowResources.CreateNameTextTemplate(xamlServices))
            };
            nameScope.Register("PrinterSeriesComboBox", PrinterSeriesComboBox);
            Grid.SetRow(PrinterSeriesComboBox, 1);
            PrinterSeriesComboBox.Bind(InputElement.IsEnabledProperty, new ReflectionBinding("IsCreate")
            {
                Source = this,
                Mode = BindingMode.OneWay
            });
            PrinterSeriesComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("PrinterSeriesVM"));
            printerGrid.Children.Add(PrinterSeriesComboBox);

            var modelsGrid = new Grid
            {
                Margin = new Thickness(4, 8, 30, 0),
                Resources =
                {
                    [typeof(TextBlock)] = new ControlTheme(typeof(TextBlock))
                    {
                        BasedOn = this.FindResource("TextBlock.PrinterModel.Tip") as ControlTheme
                    }
                },
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*")
            };
            Grid.SetRow(modelsGrid, 2);
            modelsGrid.Bind(Visual.IsVisibleProperty, new ReflectionBinding("PrinterSeriesVM.HasPrinters")
            {
                Mode = BindingMode.OneWay
            });
            printerGrid.Children.Add(modelsGrid);

            var modelsLabel = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            BindResource(modelsLabel, TextBlock.TextProperty, "PrinterSeriesType.Series.Models");
            modelsGrid.Children.Add(modelsLabel);

            var modelsSeparator = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = ": "
            };
            Grid.SetColumn(modelsSeparator, 1);
            modelsGrid.Children.Add(modelsSeparator);

            var modelsText = new TextBlock
            {
                Margin = new Thickness(6, 0, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(modelsText, 2);
            modelsText.Bind(TextBlock.TextProperty, new ReflectionBinding("PrinterSeriesVM.Printers")
            {
                Converter = this.FindResource("PrinterNamesJoinToStringConverter") as IValueConverter,
                Mode = BindingMode.OneWay
            });
            var modelsTip = new TextBlock
            {
                MaxWidth = 480,
                TextWrapping = TextWrapping.Wrap
            };
            modelsTip.Bind(TextBlock.TextProperty, new ReflectionBinding("PrinterSeriesVM.Printers")
            {
                Converter = this.FindResource("PrinterNamesJoinToStringConverter") as IValueConverter,
                Mode = BindingMode.OneWay
            });
            ToolTip.SetTip(modelsText, modelsTip);
            modelsGrid.Children.Add(modelsText);

            var buttonsHost = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(buttonsHost, 2);
            headerColumns.Children.Add(buttonsHost);

            var buttonsGrid = new Grid
            {
                Margin = new Thickness(0),
                ColumnDefinitions = new ColumnDefinitions("*,30,*")
            };
            buttonsHost.Children.Add(buttonsGrid);

            CancelButton = new EasyColorButton
            {
                Name = "CancelButton",
                Width = 80,
                Height = 32,
                CornerRadius = new CornerRadius(5),
                FontSize = 14,
                Theme = this.FindResource("Panel.Transparent.Button") as ControlTheme
            };
            nameScope.Register("CancelButton", CancelButton);
            Grid.SetRow(CancelButton, 1);
            Grid.SetColumn(CancelButton, 0);
            BindResource(CancelButton, ContentControl.ContentProperty, "CreateLabelView.Cancel");
            buttonsGrid.Children.Add(CancelButton);

            OKButton = new EasyColorButton
            {
                Name = "OKButton",
                Width = 80,
                Height = 32,
                CornerRadius = new CornerRadius(5),
                FontSize = 14,
                Theme = new ControlTheme(typeof(EasyColorButton))
                {
                    BasedOn = this.FindResource("Property.Theme.Button") as ControlTheme
                }
            };
            nameScope.Register("OKButton", OKButton);
            Grid.SetRow(OKButton, 0);
            Grid.SetColumn(OKButton, 2);

            var okContent = new Grid();
            var createText = new TextBlock();
            createText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("Foreground")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(EasyColorButton) }
            });
            createText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsCreate")
            {
                Source = this,
                Mode = BindingMode.OneWay
            });
            BindResource(createText, TextBlock.TextProperty, "CreateLabelView.OK");
            okContent.Children.Add(createText);

            var modifyText = new TextBlock();
            modifyText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("Foreground")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(EasyColorButton) }
            });
            modifyText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsCreate")
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = this.FindResource("ReverseBoolToVisibilityConverter") as IValueConverter
            });
            BindResource(modifyText, TextBlock.TextProperty, "ModifyLabelView.OK");
            okContent.Children.Add(modifyText);
            OKButton.Content = okContent;
            buttonsGrid.Children.Add(OKButton);

            // Tabs: blank label and label templates
            NewLabelTab = new TabControl
            {
                Name = "NewLabelTab",
                Margin = new Thickness(53, 29, 0, 0),
                TabStripPlacement = Dock.Top,
                Theme = this.FindResource("NewLabelTabControlCapsuleSolid") as ControlTheme
            };
            nameScope.Register("NewLabelTab", NewLabelTab);
            Grid.SetRow(NewLabelTab, 1);
            rootGrid.Children.Add(NewLabelTab);

            TabItemNew = new TabItem
            {
                Name = "TabItemNew",
                Width = 100,
                Height = 40,
                Margin = new Thickness(0)
            };
            nameScope.Register("TabItemNew", TabItemNew);
            TabItemNew.Styles.Add(new Style(x => x.OfType<TabItem>().Class(":selected").Descendant().OfType<TextBlock>().Name("Header"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                    new Setter(TextBlock.BackgroundProperty, new ImmutableSolidColorBrush(0xFF6860FF))
                }
            });
            TabItemNew.Styles.Add(new Style(x => x.OfType<TabItem>().Descendant().OfType<TextBlock>().Name("Header"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("TabItem.Unselected.Foreground"))
                }
            });

            Header = new TextBlock
            {
                Name = "Header",
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 16
            };
            nameScope.Register("Header", Header);
            BindResource(Header, TextBlock.TextProperty, "CreateLabelView.Title");
            TabItemNew.Header = Header;

            var newLabelGrid = new Grid
            {
                Margin = new Thickness(10, 15, 0, 54),
                ColumnDefinitions = new ColumnDefinitions("153*,323*,281")
            };
            TabItemNew.Content = newLabelGrid;

            var previewBorder = new ClippedBorder
            {
                Margin = new Thickness(0, 0, 30, 0),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(5)
            };
            Grid.SetColumn(previewBorder, 0);
            Grid.SetColumnSpan(previewBorder, 2);
            BindResource(previewBorder, Border.BackgroundProperty, "Panel.Background");
            previewBorder.Child = new PreviewControl
            {
                Margin = new Thickness(30, 40, 50, 50),
                Focusable = false
            };
            newLabelGrid.Children.Add(previewBorder);

            contentGrid = new Grid
            {
                Name = "contentGrid",
                Margin = new Thickness(0, -64, 30, 0),
                RowDefinitions = new RowDefinitions("*")
            };
            nameScope.Register("contentGrid", contentGrid);
            Grid.SetColumn(contentGrid, 2);
            newLabelGrid.Children.Add(contentGrid);

            var settingScroll = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            Grid.SetRow(settingScroll, 0);
            settingScroll.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width")
            {
                Source = contentGrid,
                Mode = BindingMode.OneWay
            });
            settingScroll.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height")
            {
                Source = contentGrid,
                Mode = BindingMode.OneWay
            });
            contentGrid.Children.Add(settingScroll);

            SettingPanel = new ContentControl
            {
                Name = "SettingPanel",
                Margin = new Thickness(0, 0, 30, 0)
            };
            nameScope.Register("SettingPanel", SettingPanel);
            SettingPanel.Bind(ContentControl.ContentProperty, new ReflectionBinding("CurrentView"));
            settingScroll.Content = SettingPanel;

            NewLabelTab.Items.Add(TabItemNew);

            TabItemTemplate = new TabItem
            {
                Name = "TabItemTemplate",
                Width = 100,
                Height = 40,
                Margin = new Thickness(0, 0, 50, 0)
            };
            nameScope.Register("TabItemTemplate", TabItemTemplate);
            TabItemTemplate.Styles.Add(new Style(x => x.OfType<TabItem>().Class(":selected").Descendant().OfType<TextBlock>().Name("ItemHeader"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                    new Setter(TextBlock.BackgroundProperty, new ImmutableSolidColorBrush(0xFF6860FF))
                }
            });

            ItemHeader = new TextBlock
            {
                Name = "ItemHeader",
                FontSize = 16
            };
            nameScope.Register("ItemHeader", ItemHeader);
            BindResource(ItemHeader, TextBlock.TextProperty, "CreateLabelView.LabelTemplate");
            TabItemTemplate.Header = ItemHeader;

            var templateGrid = new Grid
            {
                Margin = new Thickness(0, 10, 0, 4),
                RowDefinitions = new RowDefinitions("Auto,*,Auto")
            };
            TabItemTemplate.Content = templateGrid;

            var classificationList = new ListBox
            {
                Margin = new Thickness(10, 22, 60, 0),
                Theme = new ControlTheme(typeof(ListBox))
                {
                    BasedOn = this.FindResource("Transparent.ListBox.Theme") as ControlTheme,
                    Setters =
                    {
                        new Setter(ItemsControl.ItemsPanelProperty, new FuncTemplate<Panel?>(() => (Panel)NewLabelWindowResources.CreateHorizontalItemsPanel(xamlServices))),
                        new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ListBox>((_, _) => (Control)NewLabelWindowResources.CreateItemsControlTemplate(xamlServices)))
                    },
                    Children =
                    {
                        new Style(x => x.Nesting().Class(":disabled"))
                        {
                            Setters = { new Setter(Visual.OpacityProperty, 0.7) }
                        }
                    }
                },
                ItemTemplate = new FuncDataTemplate<Classification>((_, _) => CreateClassificationItem())
            };
            Grid.SetRow(classificationList, 0);
            classificationList.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("AllClassifications"));
            ScrollViewer.SetAllowAutoHide(classificationList, true);
            classificationList.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("SelectedClassification"));
            templateGrid.Children.Add(classificationList);

            var itemsGrid = new Grid();
            Grid.SetRow(itemsGrid, 1);
            templateGrid.Children.Add(itemsGrid);

            itemsContainer = new ListBox
            {
                Name = "itemsContainer",
                Margin = new Thickness(8, 12, 20, 0),
                Theme = new ControlTheme(typeof(ListBox))
                {
                    BasedOn = this.FindResource("NewLabel.Options.Template.Root.ListBox.Style") as ControlTheme,
                    Setters =
                    {
                        new Setter(ItemsControl.ItemContainerThemeProperty, new ControlTheme(typeof(ListBoxItem))
                        {
                            BasedOn = this.FindResource("Cloud.Options.Template.Root.ListBoxItem.Style") as ControlTheme,
                            Setters =
                            {
                                new Setter(Layoutable.MarginProperty, new Thickness(8, 6, 8, 6)),
                                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top)
                            },
                            Children =
                            {
                                new Style(x => x.Nesting().Class(":selected"))
                                {
                                    Setters = { new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x226860FF)) }
                                }
                            }
                        }),
                        new Setter(ItemsControl.ItemTemplateProperty, new FuncDataTemplate<TemplateViewModel>((_, _) => BuildTemplateItem()))
                    }
                }
            };
            nameScope.Register("itemsContainer", itemsContainer);
            itemsContainer.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsEmptyDisplayResult")
            {
                Mode = BindingMode.OneWay,
                Converter = this.FindResource("ReverseBoolToVisibilityConverter") as IValueConverter
            });
            itemsContainer.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("DisplaySelectedItems"));
            itemsGrid.Children.Add(itemsContainer);

            var emptyGrid = new Grid
            {
                Theme = this.FindResource("Home.Options.NoDatasPage.Grid.Style") as ControlTheme,
                RowDefinitions = new RowDefinitions("Auto,Auto")
            };
            emptyGrid.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsEmptyDisplayResult")
            {
                Mode = BindingMode.OneWay
            });
            itemsGrid.Children.Add(emptyGrid);

            var emptyImage = new Image
            {
                Width = 266,
                Height = 280,
                Source = new SvgImage { Source = SvgSource.Load("avares://norlenex.Editor/Themes/Images/Svgs/cloud.nodatapage.svg", null) }
            };
            Grid.SetRow(emptyImage, 0);
            emptyGrid.Children.Add(emptyImage);

            var emptySvg = new Avalonia.Svg.Skia.Svg(new Uri("avares://Norlenex.Editor/"))
            {
                Theme = this.FindResource("Cloud.Options.NoDatasPage.SvgViewbox") as ControlTheme
            };
            Grid.SetRow(emptySvg, 0);
            emptyGrid.Children.Add(emptySvg);

            var emptyText = new TextBlock
            {
                Margin = new Thickness(0, 5, 0, 0),
                Theme = this.FindResource("Home.Options.NoDatasPage.TextBlock.Style") as ControlTheme
            };
            Grid.SetRow(emptyText, 1);
            BindResource(emptyText, TextBlock.TextProperty, "Home.Option.ItemDatas.Empty");
            emptyGrid.Children.Add(emptyText);

            itemsScrollToTopPanel = new Grid { Name = "itemsScrollToTopPanel" };
            nameScope.Register("itemsScrollToTopPanel", itemsScrollToTopPanel);
            itemsGrid.Children.Add(itemsScrollToTopPanel);

            itemsScrollToTopTransfer = new TextBlock
            {
                Name = "itemsScrollToTopTransfer",
                Theme = this.FindResource("Home.Options.TtemsScrollToTop.Transfer.TextBlock.Style") as ControlTheme
            };
            nameScope.Register("itemsScrollToTopTransfer", itemsScrollToTopTransfer);
            itemsScrollToTopPanel.Children.Add(itemsScrollToTopTransfer);

            var scrollToTopButton = new EasyColorButton
            {
                Margin = new Thickness(0, 0, 36, 12),
                Theme = this.FindResource("Home.Options.Templates.ScrollToTop.Button.Style") as ControlTheme
            };
            scrollToTopButton.Click += itemsScrollToTopButton_Click;
            scrollToTopButton.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsEmptyDisplayResult")
            {
                Mode = BindingMode.OneWay,
                Converter = this.FindResource("ReverseBoolToVisibilityConverter") as IValueConverter
            });
            BindResource(scrollToTopButton, ToolTip.TipProperty, "Home.Option.BackToTop");
            var scrollToTopShadow = new DropShadowDirectionEffect
            {
                BlurRadius = 9,
                Direction = 270,
                Opacity = 0.2,
                ShadowDepth = 0
            };
            scrollToTopShadow.Bind(DropShadowEffectBase.ColorProperty, new ReflectionBinding("Foreground")
            {
                Source = itemsScrollToTopTransfer,
                Mode = BindingMode.OneWay,
                Converter = this.FindResource("SolidColorBrushToColorConverter") as IValueConverter
            });
            scrollToTopButton.Effect = scrollToTopShadow;
            var scrollToTopIcon = new Path
            {
                Theme = this.FindResource("Home.Options.TtemsScrollToTop.Path.Style") as ControlTheme
            };
            BindResource(scrollToTopIcon, Path.DataProperty, "Geometrys.Icons.Home.Option.ScrollToTop");
            scrollToTopButton.Content = scrollToTopIcon;
            itemsScrollToTopPanel.Children.Add(scrollToTopButton);

            var pagerGrid = new Grid
            {
                Margin = new Thickness(0, 2, 40, 4),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Grid.SetRow(pagerGrid, 2);
            pagerGrid.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsPagerVisible")
            {
                Mode = BindingMode.OneWay
            });
            templateGrid.Children.Add(pagerGrid);

            var pagerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            pagerGrid.Children.Add(pagerPanel);
            pagerPanel.Children.Add(CreatePagerButton("FirstPageCommand", "Home.Option.Pager.First", "Geometrys.Icons.PrintPreview.Adjust.FirstItem", new Thickness(0, 0, 4, 0)));
            pagerPanel.Children.Add(CreatePagerButton("PreviousPageCommand", "Home.Option.Pager.Previous", "Geometrys.Icons.PrintPreview.Adjust.PreviousItem", new Thickness(0, 0, 4, 0)));

            var pageInfo = new TextBlock
            {
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12
            };
            BindResource(pageInfo, TextBlock.ForegroundProperty, "Panel.Header.Foreground");
            pageInfo.Bind(TextBlock.TextProperty, new ReflectionBinding("PageInfoText")
            {
                Mode = BindingMode.OneWay
            });
            pagerPanel.Children.Add(pageInfo);

            pagerPanel.Children.Add(CreatePagerButton("NextPageCommand", "Home.Option.Pager.Next", "Geometrys.Icons.PrintPreview.Adjust.NextItem", new Thickness(0, 0, 4, 0)));
            pagerPanel.Children.Add(CreatePagerButton("LastPageCommand", "Home.Option.Pager.Last", "Geometrys.Icons.PrintPreview.Adjust.LastItem", new Thickness(0)));

            NewLabelTab.Items.Add(TabItemTemplate);

            txtSearch = new SearchTextBox
            {
                Name = "txtSearch",
                Margin = new Thickness(50, 37, 60, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                IsTransparent = true,
                Theme = this.FindResource("Cloud.Options.Toolbar.SearchTextBox.Style") as ControlTheme
            };
            nameScope.Register("txtSearch", txtSearch);
            Grid.SetRow(txtSearch, 1);
            txtSearch.Bind(SearchTextBox.SearchCommandProperty, new ReflectionBinding("SearchCommand"));
            txtSearch.Bind(SearchTextBox.SearchTextProperty, new ReflectionBinding("SearchText")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            rootGrid.Children.Add(txtSearch);

            nameScope.Complete();
        }

        /// <summary>
        /// Builds one pager button whose Command binds by path to the DataContext, e.g.
        /// "NextPageCommand".
        /// </summary>
        private EasyColorButton CreatePagerButton(string commandPath, string tipKey, string iconKey, Thickness margin)
        {
            var button = new EasyColorButton
            {
                Margin = margin,
                Theme = this.FindResource("NewLabel.Options.Pager.Button.Style") as ControlTheme
            };
            button.Bind(Button.CommandProperty, new ReflectionBinding(commandPath));
            BindResource(button, ToolTip.TipProperty, tipKey);

            // The icon geometry is looked up once here, so it does not follow later resource
            // changes, unlike the fill bound below.
            var icon = new Path
            {
                Width = 12,
                Height = 12,
                Data = this.FindResource(iconKey) as Geometry,
                Stretch = Stretch.Uniform
            };
            BindResource(icon, Shape.FillProperty, "Panel.Header.Foreground");
            button.Content = icon;
            return button;
        }

        private static void BindResource(Control target, AvaloniaProperty property, string key)
        {
            // The resource observable pushes the current value and then each later change, so the
            // property tracks theme or language switches.
            target.Bind(property, target.GetResourceObservable(key));
        }
    }
}
