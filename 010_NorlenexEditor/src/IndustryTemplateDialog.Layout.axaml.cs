/*
 * Builds the whole window in code instead of markup. It sets the window chrome, then a three-row
 * root grid holding a toolbar (printer series picker, search box, refresh), a list of top-level
 * classifications, and a content area with sub-classifications, a result list or an empty-state
 * panel, a floating scroll-to-top button and a pager. Almost every control takes its data through
 * path bindings on the inherited DataContext and its look through resource keys. Named elements go
 * into one NameScope that is attached to the window and completed at the very end, so the
 * ElementName binding on the scroll-to-top shadow can find its source.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Svg.Skia;
using norlenex.Editor.Controls;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views.Options;
using norlenex.Editor.Views.Options.Controls;
using Norlenex.Document.Views.Controls;
using Norlenex.WebApi.Model;
using Avalonia.Controls.Templates;
using Avalonia.Styling;
using Avalonia.Metadata;
using ReflectionBinding = Avalonia.Data.Binding;
using Path = Avalonia.Controls.Shapes.Path;

namespace norlenex.Editor;


public partial class IndustryTemplateDialog : SimpleWindow
{
    /// <summary>
    /// Result list created in BuildLayout; it stays null until BuildLayout has run, so other
    /// members of the class may only use it after that.
    /// </summary>
    private ListBox itemsContainer;
    /// <summary>
    /// Overlay in the result cell that holds the scroll-to-top button, also created in BuildLayout.
    /// </summary>
    private Grid itemsScrollToTopPanel;

    /// <summary>
    /// Must run once before the window is shown. The converter resources are added before any
    /// FindResource call that reads them back, and every name is registered before the scope is
    /// completed at the end.
    /// </summary>
    private void BuildLayout()
    {
        // Code-built controls are not registered by setting Name alone, so each named control is
        // registered here by hand.
        var nameScope = new NameScope();

        // BindResource follows the resource, so the title changes whenever that resource entry
        // changes.
        BindResource(this, TitleProperty, "Home.Option.IndustryFiles");
        Width = 1280;
        Height = 742;
        MinWidth = 534;
        MinHeight = 300;
        BindResource(this, BorderBrushProperty, "Panel.Background.LightLight");
        CanResize = false;
        BindResource(this, SimpleWindow.CloseButtonStyleProperty, "Cloud.EasyColorCloseButtonStyle");
        BindResource(this, ForegroundProperty, "Panel.Header.Foreground");
        IconVisibility = false;
        ShowInTaskbar = false;
        // A one-time FindResource lookup, unlike the BindResource calls around it, so this image
        // keeps the value found at this moment.
        SetValue(SimpleWindow.TitleBackgroundImageSourceProperty, this.FindResource("Images.DialogBackgroud.ShareTemplate"));
        BindResource(this, SimpleWindow.TitleBarBackgroundProperty, "Panel.Background.Transparent");
        TitleBarFontSize = 22;
        TitleBarFontWeight = FontWeight.Normal;
        BindResource(this, SimpleWindow.TitleBarForegroundProperty, "Menu.Button.Foreground.White");
        TitleBarHeight = 50;
        TitleMargin = new Thickness(24, 0, 0, 0);
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // These entries must exist before the FindResource calls for the scroll-to-top button,
        // which read them back as IValueConverter; a later Add would leave those bindings with no
        // converter.
        Resources.Add("ReverseBoolToVisibilityConverter", CreateReverseBoolConverter());
        Resources.Add("SolidColorBrushToColorConverter", CreateSolidColorBrushToColorConverter());
        Resources.Add("class1.header.textblock", CreateTitleTextTheme());
        Resources.Add("class2.header.textblock", CreatePanelHeaderTextTheme());

        // Every child spans both columns, so the star column split plays no part in the shown
        // layout. The rows are toolbar and root classifications at natural height, then the
        // content area taking the rest.
        var rootGrid = new Grid
        {
            Margin = new Thickness(0),
            ColumnDefinitions = new ColumnDefinitions("141*,719*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,*")
        };
        Content = rootGrid;

        // Toolbar: printer series, search and refresh
        var headerGrid = new Grid
        {
            Margin = new Thickness(24, 0, 102, 0),
            VerticalAlignment = VerticalAlignment.Top,
            ZIndex = 1,
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto")
        };
        // Only the first three header columns get a child, so the last Auto column has zero width.
        Grid.SetRow(headerGrid, 0);
        Grid.SetColumnSpan(headerGrid, 2);
        rootGrid.Children.Add(headerGrid);

        var templateTypePanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Orientation = Orientation.Horizontal
        };
        Grid.SetColumn(templateTypePanel, 0);
        headerGrid.Children.Add(templateTypePanel);

        var templateTypeText = new TextBlock();
        BindResource(templateTypeText, TextBlock.ForegroundProperty, "Menu.Button.Foreground.White");
        BindResource(templateTypeText, TextBlock.TextProperty, "Home.Option.Toolbar.TemplateType.SharedFiles");
        templateTypeText.Theme = FindTheme("Home.Options.Toolbar.Template.Type.TextBlock.Style");
        templateTypePanel.Children.Add(templateTypeText);

        var colonText = new TextBlock { Margin = new Thickness(0, 0, 10, 0) };
        BindResource(colonText, TextBlock.ForegroundProperty, "Menu.Button.Foreground.White");
        colonText.Text = ":";
        colonText.Theme = FindTheme("Home.Options.Toolbar.Template.Type.TextBlock.Style");
        ToolTip.SetTip(colonText, null);
        templateTypePanel.Children.Add(colonText);

        var printerSeriesComboBox = new EasyColorComboBox();
        // The picker and both classification lists share this binding, so all three are disabled
        // together whenever CanRefreshData is false.
        printerSeriesComboBox.Bind(InputElement.IsEnabledProperty, CreateBinding("CanRefreshData", BindingMode.OneWay));
        printerSeriesComboBox.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("PrinterSeriesVMList", BindingMode.OneWay));
        // Default mode defers to SelectedItem's own default, which is two-way, so picking a series
        // writes PrinterSeriesVM back to the view model.
        printerSeriesComboBox.Bind(SelectingItemsControl.SelectedItemProperty, CreateBinding("PrinterSeriesVM"));
        printerSeriesComboBox.Theme = FindTheme("Home.Options.Toolbar.Template.Type.ComboBox.Style");
        printerSeriesComboBox.ItemTemplate = CreateNameItemTemplate();
        templateTypePanel.Children.Add(printerSeriesComboBox);

        var searchTextBox = new SearchTextBox();
        Grid.SetColumn(searchTextBox, 1);
        searchTextBox.Bind(SearchTextBox.SearchCommandProperty, CreateBinding("SearchCommand"));
        // PropertyChanged pushes each keystroke to SearchText instead of waiting for the box to
        // lose focus.
        searchTextBox.Bind(SearchTextBox.SearchTextProperty, new ReflectionBinding
        {
            Path = "SearchText",
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        searchTextBox.Theme = FindTheme("Cloud.Options.Toolbar.SearchTextBox.Style");
        headerGrid.Children.Add(searchTextBox);

        var refreshButton = new EasyColorButton { Margin = new Thickness(20, 0, 0, 0) };
        Grid.SetColumn(refreshButton, 2);
        refreshButton.Bind(Button.CommandProperty, CreateBinding("RefreshCommand"));
        BindResource(refreshButton, TemplatedControl.ForegroundProperty, "Menu.Button.Foreground.White");
        refreshButton.Theme = FindTheme("Home.Options.Toolbar.Button.Style");
        BindResource(refreshButton, ToolTip.TipProperty, "Home.Option.Toolbar.Refresh");
        headerGrid.Children.Add(refreshButton);

        var refreshContent = new StackPanel { Orientation = Orientation.Horizontal };
        refreshButton.Content = refreshContent;

        // Looked up once. If the key is missing or is not a Geometry, the icon is simply empty.
        var refreshIcon = new Path
        {
            Data = this.FindResource("Geometrys.Icons.Home.Options.Refresh") as Geometry,
            Theme = FindTheme("Home.Options.Toolbar.Button.Path.Style")
        };
        refreshContent.Children.Add(refreshIcon);

        var refreshText = new TextBlock { Margin = new Thickness(7, 0, 0, 0) };
        // The label takes its colour from the enclosing button, so it follows whatever Foreground
        // the resource or the button theme gives that button. The ancestor is only found once the
        // label is in the tree.
        refreshText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(EasyColorButton) },
            Path = "Foreground",
            Mode = BindingMode.OneWay
        });
        BindResource(refreshText, TextBlock.TextProperty, "Home.Option.Toolbar.Refresh");
        refreshText.Theme = FindTheme("Home.Options.Toolbar.Button.TextBlock.Style");
        refreshContent.Children.Add(refreshText);

        // Top-level classifications
        var rootClassificationGrid = new Grid { Margin = new Thickness(0, 30, 0, 0) };
        Grid.SetRow(rootClassificationGrid, 1);
        Grid.SetColumnSpan(rootClassificationGrid, 2);
        rootGrid.Children.Add(rootClassificationGrid);

        var rootClassificationList = new ListBox { Margin = new Thickness(3, 0, 3, 0) };
        Grid.SetRow(rootClassificationList, 1);
        rootClassificationList.Bind(InputElement.IsEnabledProperty, CreateBinding("CanRefreshData", BindingMode.OneWay));
        rootClassificationList.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("RootClassifications"));
        rootClassificationList.Bind(SelectingItemsControl.SelectedItemProperty, CreateBinding("SelectedRootClassification"));
        // Each call creates a new panel template and control template, so the two lists get their
        // own instances of the same theme.
        rootClassificationList.Theme = CreateClassificationListTheme(CreateHorizontalItemsPanel(), CreateItemsControlTemplate());
        // The builder ignores the item and the name scope. The built control gets the
        // Classification as its DataContext, and recycling lets one built control be reused for
        // another Classification.
        rootClassificationList.ItemTemplate = new FuncDataTemplate<Classification>((_, _) => BuildRootClassificationItem(), true);
        rootClassificationGrid.Children.Add(rootClassificationList);

        // Sub classifications, results and pager
        var contentGrid = new Grid
        {
            Margin = new Thickness(0),
            RowDefinitions = new RowDefinitions("Auto,*,Auto")
        };
        // Rows are sub-classifications at natural height, results filling the rest, and the pager
        // at natural height.
        Grid.SetRow(contentGrid, 2);
        Grid.SetColumnSpan(contentGrid, 2);
        BindResource(contentGrid, Panel.BackgroundProperty, "Panel.Background.LightLight");
        rootGrid.Children.Add(contentGrid);

        var classificationGrid = new Grid();
        Grid.SetRow(classificationGrid, 0);
        BindResource(classificationGrid, Panel.BackgroundProperty, "Panel.Background.LightLight");
        contentGrid.Children.Add(classificationGrid);

        var classificationList = new ListBox { Margin = new Thickness(14, 27, 14, 0) };
        Grid.SetRow(classificationList, 1);
        classificationList.Bind(InputElement.IsEnabledProperty, CreateBinding("CanRefreshData", BindingMode.OneWay));
        classificationList.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("Classifications"));
        classificationList.Bind(SelectingItemsControl.SelectedItemProperty, CreateBinding("SelectedClassification"));
        classificationList.Theme = CreateClassificationListTheme(CreateHorizontalItemsPanel(), CreateItemsControlTemplate());
        classificationList.ItemTemplate = new FuncDataTemplate<Classification>((_, _) => BuildClassificationItem(), true);
        classificationGrid.Children.Add(classificationList);

        var resultGrid = new Grid();
        Grid.SetRow(resultGrid, 1);
        BindResource(resultGrid, Panel.BackgroundProperty, "Panel.Background.LightLight");
        contentGrid.Children.Add(resultGrid);

        // The same name is set on the control and registered in the scope, so lookups by name
        // through the window's scope resolve to this field's instance.
        itemsContainer = new ListBox { Name = "itemsContainer" };
        nameScope.Register("itemsContainer", itemsContainer);
        itemsContainer.Margin = new Thickness(0, 10, 23, 0);
        // The list, the empty-state grid and the scroll-to-top overlay share one cell of
        // resultGrid, so their visibility bindings decide what is seen.
        itemsContainer.Bind(Visual.IsVisibleProperty, CreateBinding("IsDisplayResult", BindingMode.OneWay));
        itemsContainer.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("DisplaySelectedItems"));
        // Derives from the shared result list theme and adds only the item template, which builds
        // one item view per TemplateViewModel with recycling on.
        var itemsContainerTheme = new ControlTheme(typeof(ListBox))
        {
            BasedOn = FindTheme("Cloud.Options.Template.Root.ListBox.Style")
        };
        itemsContainerTheme.Setters.Add(new Setter(ItemsControl.ItemTemplateProperty,
            new FuncDataTemplate<TemplateViewModel>((_, _) => BuildTemplateItem(), true)));
        itemsContainer.Theme = itemsContainerTheme;
        resultGrid.Children.Add(itemsContainer);

        // Shown through IsEmptyDisplayResult, separate from IsDisplayResult on the list, so the
        // view model controls both flags.
        var noDataGrid = new Grid();
        noDataGrid.Bind(Visual.IsVisibleProperty, CreateBinding("IsEmptyDisplayResult", BindingMode.OneWay));
        noDataGrid.Theme = FindTheme("Home.Options.NoDatasPage.Grid.Style");
        noDataGrid.RowDefinitions = new RowDefinitions("Auto,Auto");
        resultGrid.Children.Add(noDataGrid);

        // Fixed 266 by 280 size, so the image keeps its size whatever the window size.
        var noDataImage = new Image
        {
            Width = 266,
            Height = 280,
            Source = new SvgImage { Source = SvgSource.Load("avares://norlenex.Editor/Themes/Images/Svgs/cloud.nodatapage.svg", null) }
        };
        Grid.SetRow(noDataImage, 0);
        noDataGrid.Children.Add(noDataImage);

        var noDataSvg = new Avalonia.Svg.Skia.Svg(new Uri("avares://Norlenex.Editor/Views/Dialog/IndustryTemplateDialog.axaml"));
        Grid.SetRow(noDataSvg, 0);
        noDataSvg.Theme = FindTheme("Cloud.Options.NoDatasPage.SvgViewbox");
        noDataGrid.Children.Add(noDataSvg);

        var noDataText = new TextBlock { Margin = new Thickness(0, 5, 0, 0) };
        Grid.SetRow(noDataText, 1);
        BindResource(noDataText, TextBlock.TextProperty, "Home.Option.ItemDatas.Empty");
        noDataText.Theme = FindTheme("Home.Options.NoDatasPage.TextBlock.Style");
        noDataGrid.Children.Add(noDataText);

        // Added after the list and the empty-state grid in the same cell, so it draws above both.
        itemsScrollToTopPanel = new Grid { Name = "itemsScrollToTopPanel" };
        nameScope.Register("itemsScrollToTopPanel", itemsScrollToTopPanel);
        resultGrid.Children.Add(itemsScrollToTopPanel);

        // Registered by name because the shadow's colour binding reads this TextBlock's Foreground
        // through ElementName.
        var itemsScrollToTopTransfer = new TextBlock { Name = "itemsScrollToTopTransfer" };
        nameScope.Register("itemsScrollToTopTransfer", itemsScrollToTopTransfer);
        itemsScrollToTopTransfer.Theme = FindTheme("Home.Options.TtemsScrollToTop.Transfer.TextBlock.Style");
        itemsScrollToTopPanel.Children.Add(itemsScrollToTopTransfer);

        var scrollToTopButton = new EasyColorButton { Margin = new Thickness(0, 0, 36, 100) };
        // Subscribing with Direct and Bubble catches clicks raised on the button itself and ones
        // bubbling up from its icon, though not ones already marked handled.
        scrollToTopButton.AddHandler(Button.ClickEvent, itemsScrollToTopButton_Click, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // Visibility comes from IsEmptyDisplayResult passed through the converter added to
        // Resources at the top of this method.
        scrollToTopButton.Bind(Visual.IsVisibleProperty, new ReflectionBinding
        {
            Path = "IsEmptyDisplayResult",
            Mode = BindingMode.OneWay,
            Converter = this.FindResource("ReverseBoolToVisibilityConverter") as IValueConverter
        });
        scrollToTopButton.Theme = FindTheme("Home.Options.Templates.ScrollToTop.Button.Style");
        BindResource(scrollToTopButton, ToolTip.TipProperty, "Home.Option.BackToTop");
        // Depth 0 puts the shadow straight under the button, so only the 9-pixel blur at 20%
        // opacity shows around it.
        var scrollToTopShadow = new DropShadowDirectionEffect
        {
            BlurRadius = 9,
            Direction = 270,
            Opacity = 0.2,
            ShadowDepth = 0
        };
        // The effect is not part of the visual tree and cannot find a name scope on its own, so
        // the scope is passed in explicitly. It is held weakly, and the converter turns the
        // source's Foreground brush into the Color the shadow needs.
        scrollToTopShadow.Bind(DropShadowEffectBase.ColorProperty, new ReflectionBinding
        {
            ElementName = "itemsScrollToTopTransfer",
            Path = "Foreground",
            Mode = BindingMode.OneWay,
            Converter = this.FindResource("SolidColorBrushToColorConverter") as IValueConverter,
            NameScope = new WeakReference<INameScope?>(nameScope)
        });
        scrollToTopButton.Effect = scrollToTopShadow;
        itemsScrollToTopPanel.Children.Add(scrollToTopButton);

        var scrollToTopIcon = new Path();
        BindResource(scrollToTopIcon, Path.DataProperty, "Geometrys.Icons.Home.Option.ScrollToTop");
        scrollToTopIcon.Theme = FindTheme("Home.Options.TtemsScrollToTop.Path.Style");
        scrollToTopButton.Content = scrollToTopIcon;

        // Centred under the results and shown only while IsPagerVisible is true.
        var pagerGrid = new Grid
        {
            Margin = new Thickness(28, 8, 28, 16),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetRow(pagerGrid, 2);
        pagerGrid.Bind(Visual.IsVisibleProperty, CreateBinding("IsPagerVisible", BindingMode.OneWay));
        contentGrid.Children.Add(pagerGrid);

        var pagerPanel = new StackPanel { Orientation = Orientation.Horizontal };
        pagerGrid.Children.Add(pagerPanel);

        // Order is first, previous, page text, next, last. Each item has a 12-pixel right gap
        // except the last, which ends the row with zero margin.
        pagerPanel.Children.Add(CreatePagerButton("FirstPageCommand", "Home.Option.Pager.First",
            "Geometrys.Icons.PrintPreview.Adjust.FirstItem", new Thickness(0, 0, 12, 0)));
        pagerPanel.Children.Add(CreatePagerButton("PreviousPageCommand", "Home.Option.Pager.Previous",
            "Geometrys.Icons.PrintPreview.Adjust.PreviousItem", new Thickness(0, 0, 12, 0)));

        var pageInfoText = new TextBlock
        {
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 14
        };
        BindResource(pageInfoText, TextBlock.ForegroundProperty, "Panel.Header.Foreground");
        pageInfoText.Bind(TextBlock.TextProperty, CreateBinding("PageInfoText", BindingMode.OneWay));
        pagerPanel.Children.Add(pageInfoText);

        pagerPanel.Children.Add(CreatePagerButton("NextPageCommand", "Home.Option.Pager.Next",
            "Geometrys.Icons.PrintPreview.Adjust.NextItem", new Thickness(0, 0, 12, 0)));
        pagerPanel.Children.Add(CreatePagerButton("LastPageCommand", "Home.Option.Pager.Last",
            "Geometrys.Icons.PrintPreview.Adjust.LastItem", new Thickness(0)));

        // Completing the scope lets pending name lookups such as the shadow's ElementName binding
        // resolve. Any name must be registered before this call.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds one pager button. The command comes from the view model path and the tooltip follows
    /// a resource. The icon's geometry is looked up once from iconKey and drawn 16 by 16 with its
    /// fill bound to the header foreground.
    /// </summary>
    private EasyColorButton CreatePagerButton(string commandPath, string tipKey, string iconKey, Thickness margin)
    {
        var button = new EasyColorButton { Margin = margin };
        button.Bind(Button.CommandProperty, CreateBinding(commandPath));
        button.Theme = FindTheme("Home.Options.Pager.Button.Style");
        BindResource(button, ToolTip.TipProperty, tipKey);

        var icon = new Path
        {
            Width = 16,
            Height = 16,
            Data = this.FindResource(iconKey) as Geometry
        };
        BindResource(icon, Shape.FillProperty, "Panel.Header.Foreground");
        icon.Stretch = Stretch.Uniform;
        button.Content = icon;
        return button;
    }

    /// <summary>
    /// Shared theme for both classification lists. The templates build a new panel and template
    /// tree for each list that applies the theme, so the two lists never share instances.
    /// </summary>
    private ControlTheme CreateClassificationListTheme(ITemplate<Panel?> itemsPanel, IControlTemplate template)
    {
        var theme = new ControlTheme(typeof(ListBox))
        {
            BasedOn = FindTheme("Transparent.ListBox.Theme")
        };
        theme.Setters.Add(new Setter(ItemsControl.ItemsPanelProperty, itemsPanel));
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, template));

        // Uses the :disabled pseudo-class on the list itself, so a list disabled by CanRefreshData
        // is dimmed to 70% opacity.
        var disabledStyle = new Style(x => x.Nesting().Class(":disabled"));
        disabledStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.7));
        theme.Children.Add(disabledStyle);
        return theme;
    }

    /// <summary>
    /// Returns null when the key is missing or names something other than a ControlTheme; assigning
    /// that null clears the control's explicit theme.
    /// </summary>
    private ControlTheme? FindTheme(string key)
    {
        return this.FindResource(key) as ControlTheme;
    }

    /// <summary>
    /// With the Default mode each property uses its own default direction: one-way for most,
    /// two-way for properties such as SelectedItem.
    /// </summary>
    private static ReflectionBinding CreateBinding(string path, BindingMode mode = BindingMode.Default)
    {
        return new ReflectionBinding { Path = path, Mode = mode };
    }

    private static void BindResource(StyledElement target, AvaloniaProperty property, string key)
    {
        // The observable delivers the current resource value and then each later change, which is
        // how this differs from the one-time FindResource lookups in this class.
        target.Bind(property, target.GetResourceObservable(key));
    }
}
