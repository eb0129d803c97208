/*
 * Builds the recent-files page entirely in code: a toolbar with search, clear and refresh, a
 * title, a list of file tiles with an empty-state panel and a back-to-top button stacked over it,
 * and a pager along the bottom. Controls are wired to their view model by reflection bindings
 * resolved at run time against the DataContext, so property and command names appear here as plain
 * strings. Themes, icons and texts come from resource keys, either read once through a local
 * lookup or followed live through resource observables. The view keeps the list and the
 * back-to-top panel in fields. A name scope is filled as the tree is built and is attached and
 * completed only after the whole tree exists.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Files;
using norlenex.Editor.Views.Options.Controls;
using System;
using ReflectionBinding = Avalonia.Data.Binding;
using Path = Avalonia.Controls.Shapes.Path;
namespace norlenex.Editor.Views.Options;

public partial class RecentFilesView : UserControl
{
    /// <summary>
    /// Holds the same ListBox that PopulateLayout builds and registers as itemsContainer; it stays
    /// null until InitializeComponent has run.
    /// </summary>
    private ListBox itemsContainer;
    /// <summary>
    /// Holds the back-to-top grid built by PopulateLayout, assigned alongside itemsContainer.
    /// </summary>
    private Grid itemsScrollToTopPanel;

    /// <summary>The view's layout, built in code by PopulateLayout.</summary>
    private void InitializeComponent() => PopulateLayout(App.ServiceProvider, this);

    /// <summary>
    /// Static, so every handler and field it touches is reached through the view argument;
    /// serviceProvider is passed on to the item builder, which does not read it.
    /// </summary>
    private static void PopulateLayout(IServiceProvider serviceProvider, RecentFilesView view)
    {
        // Reads a resource once: the view's own lookup runs first, so the deferred entries added
        // to view.Resources below are found here, and the application is the fallback. Null comes
        // back when neither has the key or no Application exists. Callers cast the result, so a
        // key holding the wrong type throws InvalidCastException, while a missing key just leaves
        // the property null.
        object? StaticResource(string key)
        {
            if (view.TryFindResource(key, out var value))
                return value;
            return Application.Current?.FindResource(key);
        }

        // Unlike StaticResource, this follows the key through an observable, so the property
        // updates whenever the resource changes; that is why localized texts, tool tips and
        // brushes go through it.
        void BindResource(StyledElement target, AvaloniaProperty property, string key)
        {
            target.Bind(property, target.GetResourceObservable(key));
        }

        // Builds one toolbar button for the given grid column: an icon, then a label spaced 7
        // pixels from it, both in a horizontal stack. The 40-pixel left margin keeps each button
        // apart from the one or the search box before it. The command name is bound by reflection,
        // so a misspelled name leaves the button without a command instead of failing to compile.
        EasyColorButton CreateToolbarButton(int column, string command, string tipKey, string iconKey, string textKey)
        {
            var button = new EasyColorButton { Margin = new Thickness(40, 0, 0, 0) };
            Grid.SetColumn(button, column);
            button.Bind(Button.CommandProperty, new ReflectionBinding(command));
            button.Theme = (ControlTheme?)StaticResource("Home.Options.Toolbar.Button.Style");
            BindResource(button, ToolTip.TipProperty, tipKey);

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            button.Content = panel;

            var icon = new Path();
            icon.Data = (Geometry?)StaticResource(iconKey);
            icon.Theme = (ControlTheme?)StaticResource("Home.Options.Toolbar.Button.Path.Style");
            panel.Children.Add(icon);

            var text = new TextBlock { Margin = new Thickness(7, 0, 0, 0) };
            BindResource(text, TextBlock.TextProperty, textKey);
            text.Theme = (ControlTheme?)StaticResource("Home.Options.Toolbar.Button.TextBlock.Style");
            panel.Children.Add(text);

            return button;
        }

        // Builds one icon-only pager button. The 16 by 16 path uses Stretch.Uniform, so icon
        // geometries of any size keep their aspect ratio, and its fill follows
        // Panel.Header.Foreground live. The margin comes from the caller, so the last button can
        // drop its trailing gap.
        EasyColorButton CreatePagerButton(string command, string tipKey, string iconKey, Thickness margin)
        {
            var button = new EasyColorButton { Margin = margin };
            button.Bind(Button.CommandProperty, new ReflectionBinding(command));
            button.Theme = (ControlTheme?)StaticResource("Home.Options.Pager.Button.Style");
            BindResource(button, ToolTip.TipProperty, tipKey);

            var icon = new Path { Width = 16, Height = 16 };
            icon.Data = (Geometry?)StaticResource(iconKey);
            BindResource(icon, Path.FillProperty, "Panel.Header.Foreground");
            icon.Stretch = Stretch.Uniform;
            button.Content = icon;

            return button;
        }

        // One file's tile (the item layout of RecentFilesView.xaml).
        Control CreateFileInfoItem(IServiceProvider _)
        {
            // Called by the data template once per realized item, so every tile gets fresh
            // controls, and its bindings resolve against that item's FileInfoViewModel
            // DataContext. The root grid has no rows or columns, so the tile button, the more
            // button and the rename box all share one cell and overlap.
            var root = new Grid { Margin = new Thickness(0, 4, 0, 4) };
            root.Theme = (ControlTheme?)StaticResource("Home.Options.Template.Item.Root.Grid.Style");

            var button = new EasyColorButton { Theme = (ControlTheme?)StaticResource("Home.Options.Template.Item.Button.Style") };
            // Double-tapping the tile runs OpenCommand through a behavior, because Button has no
            // double-tap command of its own.
            var open = new Avalonia.Xaml.Interactions.Core.InvokeCommandAction();
            open.Bind(Avalonia.Xaml.Interactions.Core.InvokeCommandAction.CommandProperty, new ReflectionBinding("OpenCommand"));
            var doubleTapped = new Avalonia.Xaml.Interactions.Core.EventTriggerBehavior { EventName = "DoubleTapped" };
            doubleTapped.Actions.Add(open);
            Avalonia.Xaml.Interactivity.Interaction.GetBehaviors(button).Add(doubleTapped);
            var menu = new ContextMenu();
            // The context menu and the more flyout below list the same four commands with the same
            // resource keys. Each has its own array, so a command added to one must be added to
            // the other to keep right-click and the more button in step.
            foreach (var (command, header) in new[] { ("OpenCommand", "Home.Option.ContentMenu.Open.RecentFiles"),
                ("PrintCommand", "Home.Option.ContentMenu.Print.RecentFiles"), ("DeleteCommand", "Home.Option.ContentMenu.Delete.RecentFiles"),
                ("LocationCommand", "Home.Option.FileItem.Location") })
            {
                var item = new MenuItem();
                item.Bind(MenuItem.CommandProperty, new ReflectionBinding(command));
                BindResource(item, HeaderedSelectingItemsControl.HeaderProperty, header);
                menu.Items.Add(item);
            }
            button.ContextMenu = menu;
            // The preview image fills the star row, and the description sits in the Auto row under
            // it, sized to its text.
            var buttonGrid = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
            var imageBorder = new ClippedBorder { Margin = new Thickness(10) };
            imageBorder.Theme = (ControlTheme?)StaticResource("Home.Options.Template.Item.ImageBorder.Style");
            var image = new Image { Margin = new Thickness(20), Theme = (ControlTheme?)StaticResource("Home.Options.Template.Item.Image.Style") };
            image.Bind(Image.SourceProperty, new ReflectionBinding("PreviewImage"));
            imageBorder.Child = image;
            buttonGrid.Children.Add(imageBorder);
            var desc = new StackPanel { Margin = new Thickness(18, 20, 50, 13) };
            desc.Theme = (ControlTheme?)StaticResource("Home.Options.Template.Item.Desc.StackPanel.Style");
            Grid.SetRow(desc, 1);
            // Hidden with empty text, so it takes no space in the stack panel.
            desc.Children.Add(new TextBlock { Name = "placeholderTextBlock", IsVisible = false, Text = "",
                Theme = (ControlTheme?)StaticResource("Home.Options.Template.Item.Name.Button.TextBlock.Style") });
            var size = new TextBlock { Theme = (ControlTheme?)StaticResource("Home.Options.Template.Item.Size.Button.TextBlock.Style") };
            // Both numbers use the F0 format, so they are rounded to whole units: Width 210.4 and
            // Height 296.8 show as 210mm × 297mm. The binding is one-way, so the text only follows
            // the view model.
            size.Bind(TextBlock.TextProperty, new MultiBinding
            {
                Mode = BindingMode.OneWay,
                StringFormat = "{0:F0}mm × {1:f0}mm",
                Bindings = { new ReflectionBinding("Width"), new ReflectionBinding("Height") },
            });
            desc.Children.Add(size);
            buttonGrid.Children.Add(desc);
            button.Content = buttonGrid;
            root.Children.Add(button);

            // ZIndex 1 draws this button above the tile button and the rename box that share its
            // cell, so pointer input at the bottom-right corner reaches it rather than the tile.
            var more = new Button
            {
                Name = "tb",
                Margin = new Thickness(0, 0, 14, 18),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Tag = "RecentFilesMore",
                Theme = (ControlTheme?)StaticResource("PointMoreButtonStyle"),
                ZIndex = 1,
            };
            var items = new StackPanel { Orientation = Orientation.Vertical, Spacing = 1 };
            foreach (var (command, content) in new[] { ("OpenCommand", "Home.Option.ContentMenu.Open.RecentFiles"),
                ("PrintCommand", "Home.Option.ContentMenu.Print.RecentFiles"), ("DeleteCommand", "Home.Option.ContentMenu.Delete.RecentFiles"),
                ("LocationCommand", "Home.Option.FileItem.Location") })
            {
                // Each flyout entry runs its bound command and also raises the view's
                // MoreMenuItem_Click handler.
                var item = new EasyColorButton { Theme = (ControlTheme?)StaticResource("RecentFiles.More.Item.Button.Style") };
                item.Click += view.MoreMenuItem_Click;
                item.Bind(Button.CommandProperty, new ReflectionBinding(command));
                BindResource(item, ContentControl.ContentProperty, content);
                items.Children.Add(item);
            }
            var flyoutBorder = new Border
            {
                MinWidth = 112,
                Padding = new Thickness(4),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                BoxShadow = BoxShadows.Parse("0 2 10 0 #33000000"),
                Child = items,
            };
            BindResource(flyoutBorder, Border.BackgroundProperty, "MenuItem.Button.Background");
            BindResource(flyoutBorder, Border.BorderBrushProperty, "Separator.Foreground.LightLight");
            // Opens below the more button, aligned to its right edge; the view's
            // MoreFlyout_Opening handler runs each time the flyout is about to show.
            var flyout = new Flyout
            {
                Placement = PlacementMode.BottomEdgeAlignedRight,
                ShowMode = FlyoutShowMode.Standard,
                FlyoutPresenterTheme = (ControlTheme?)StaticResource("RecentFiles.More.FlyoutPresenter"),
                Content = flyoutBorder,
            };
            flyout.Opening += view.MoreFlyout_Opening;
            more.Flyout = flyout;
            root.Children.Add(more);

            // IsNameEditing and Name are bound two-way, so the rename box can switch editing off
            // and write the new name back into the item's view model. It is added last, so at
            // equal ZIndex it lies above the tile button.
            var rename = new RenameTextBox { Margin = new Thickness(19, 8, 0, 31) };
            rename.Bind(RenameTextBox.IsEditingProperty, new ReflectionBinding("IsNameEditing") { Mode = BindingMode.TwoWay });
            rename.Bind(RenameTextBox.RenameCommandProperty, new ReflectionBinding("StartRenameCommand"));
            rename.Bind(RenameTextBox.TextProperty, new ReflectionBinding("Name") { Mode = BindingMode.TwoWay });
            rename.Theme = (ControlTheme?)StaticResource("Home.Options.Template.Item.Name.Button.RenameTextBox.Style");
            root.Children.Add(rename);
            return root;
        }

        // Collects the names of controls that may be looked up later. It is attached and completed
        // only at the very end, after every Register call, because a completed scope accepts no
        // more registrations.
        var nameScope = new NameScope();

        var resources = (ResourceDictionary)view.Resources;
        // These entries are added before any control is built because StaticResource searches the
        // view first: the list binding below reads the converter, and every tile reads the
        // more-button theme. AddDeferred runs each factory only on the first lookup of its key.
        resources.AddDeferred("ReverseBoolToVisibilityConverter", sp => CreateReverseBoolConverter());
        resources.AddDeferred("SolidColorBrushToColorConverter", sp => CreateSolidColorBrushToColorConverter());
        resources.AddDeferred("PointMoreButtonStyle", sp => CreateMoreButtonTheme());
        resources.AddDeferred("RecentFiles.More.FlyoutPresenter", sp => CreateFlyoutPresenterTheme());
        resources.AddDeferred("RecentFiles.More.Item.Button.Style", sp => view.CreateMenuButtonTheme());

        // Four rows: the toolbar and the title take their natural height, the content area takes
        // all remaining space, and the pager takes its natural height at the bottom.
        var rootGrid = new Grid();
        view.Content = rootGrid;
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        // Toolbar: search, clear and refresh
        var toolbarGrid = new Grid { Margin = new Thickness(24, 32, 24, 0) };
        Grid.SetRow(toolbarGrid, 0);
        // The search box stretches over the star column, while the clear and refresh buttons keep
        // their natural width in the two Auto columns.
        toolbarGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        toolbarGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        toolbarGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        rootGrid.Children.Add(toolbarGrid);

        var searchTextBox = new SearchTextBox();
        Grid.SetColumn(searchTextBox, 0);
        searchTextBox.Bind(SearchTextBox.SearchCommandProperty, new ReflectionBinding("SearchCommand"));
        // PropertyChanged pushes every keystroke into SearchText instead of waiting for the box to
        // lose focus.
        searchTextBox.Bind(SearchTextBox.SearchTextProperty, new ReflectionBinding("SearchText")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        });
        searchTextBox.Theme = (ControlTheme?)StaticResource("Home.Options.Toolbar.SearchTextBox.Style");
        toolbarGrid.Children.Add(searchTextBox);

        toolbarGrid.Children.Add(CreateToolbarButton(1, "ClearCommand", "Home.Option.Toolbar.Clear.RecentFiles.Tip",
            "Geometrys.Icons.Home.Options.Clear", "Home.Option.Toolbar.Clear"));
        toolbarGrid.Children.Add(CreateToolbarButton(2, "RefreshCommand", "Home.Option.Toolbar.Refresh",
            "Geometrys.Icons.Home.Options.Refresh", "Home.Option.Toolbar.Refresh"));

        // Title
        var titleText = new TextBlock { Margin = new Thickness(28, 31, 28, 0) };
        Grid.SetRow(titleText, 1);
        BindResource(titleText, TextBlock.TextProperty, "Home.Option.RecentFiles");
        titleText.Theme = (ControlTheme?)StaticResource("Home.Options.Title.TextBlock.Style");
        rootGrid.Children.Add(titleText);

        // Content area
        var contentGrid = new Grid { Margin = new Thickness(19, 22, 4, 22) };
        Grid.SetRow(contentGrid, 2);
        rootGrid.Children.Add(contentGrid);

        // The field, the registered name and the control added to the grid all refer to this one
        // instance.
        var itemsContainer = new ListBox { Name = "itemsContainer" };
        view.itemsContainer = itemsContainer;
        nameScope.Register("itemsContainer", itemsContainer);
        itemsContainer.Margin = new Thickness(0, 0, 0, 0);
        // The list and noDataGrid read the same IsEmptyDisplayResult flag, the list through
        // ReverseBoolToVisibilityConverter and the grid directly, so both react together when the
        // result set becomes empty or filled again.
        itemsContainer.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsEmptyDisplayResult")
        {
            Mode = BindingMode.OneWay,
            Converter = (IValueConverter?)StaticResource("ReverseBoolToVisibilityConverter"),
        });
        itemsContainer.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("DisplayLatestFileInfos"));
        // Wraps the shared list style in a new theme instead of assigning it directly; if the key
        // is missing, BasedOn is null and the theme carries no setters.
        itemsContainer.Theme = new ControlTheme
        {
            BasedOn = (ControlTheme?)StaticResource("Home.Options.Template.Root.ListBox.Style"),
            TargetType = typeof(ListBox),
        };
        // Both template arguments, the item and the name scope, are ignored: controls are built
        // from scratch and pick up the item through DataContext. Only FileInfoViewModel items
        // match this template.
        itemsContainer.ItemTemplate = new FuncDataTemplate<FileInfoViewModel>((_, _) => CreateFileInfoItem(serviceProvider));
        contentGrid.Children.Add(itemsContainer);

        // Empty state
        var noDataGrid = new Grid();
        noDataGrid.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsEmptyDisplayResult") { Mode = BindingMode.OneWay });
        noDataGrid.Theme = (ControlTheme?)StaticResource("Home.Options.NoDatasPage.Grid.Style");
        noDataGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        noDataGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        contentGrid.Children.Add(noDataGrid);

        var noDataImage = new Image();
        Grid.SetRow(noDataImage, 0);
        noDataImage.Theme = (ControlTheme?)StaticResource("Home.Options.NoDatasPage.SvgViewbox");
        noDataGrid.Children.Add(noDataImage);

        var noDataText = new TextBlock { Margin = new Thickness(0, 5, 0, 0) };
        Grid.SetRow(noDataText, 1);
        BindResource(noDataText, TextBlock.TextProperty, "Home.Option.ItemDatas.Empty");
        noDataText.Theme = (ControlTheme?)StaticResource("Home.Options.NoDatasPage.TextBlock.Style");
        noDataGrid.Children.Add(noDataText);

        // Back to top
        var itemsScrollToTopPanel = new Grid { Name = "itemsScrollToTopPanel" };
        view.itemsScrollToTopPanel = itemsScrollToTopPanel;
        nameScope.Register("itemsScrollToTopPanel", itemsScrollToTopPanel);
        // Added after the list and the empty-state grid into the same single-cell grid, so it is
        // drawn over them instead of taking layout space of its own.
        contentGrid.Children.Add(itemsScrollToTopPanel);

        // Its Foreground is the colour source for the back-to-top button's shadow below.
        var itemsScrollToTopTransfer = new TextBlock { Name = "itemsScrollToTopTransfer" };
        nameScope.Register("itemsScrollToTopTransfer", itemsScrollToTopTransfer);
        itemsScrollToTopTransfer.Theme = (ControlTheme?)StaticResource("Home.Options.TtemsScrollToTop.Transfer.TextBlock.Style");
        itemsScrollToTopPanel.Children.Add(itemsScrollToTopTransfer);

        var scrollToTopButton = new EasyColorButton { Margin = new Thickness(0, 0, 36, 100) };
        // Direct plus Bubble routing lets the handler see Click raised by the button itself and
        // Click bubbling up from elements inside it.
        scrollToTopButton.AddHandler(Button.ClickEvent, view.itemsScrollToTopButton_Click,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
        scrollToTopButton.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsEmptyDisplayResult")
        {
            Mode = BindingMode.OneWay,
            Converter = (IValueConverter?)StaticResource("ReverseBoolToVisibilityConverter"),
        });
        scrollToTopButton.Theme = (ControlTheme?)StaticResource("Home.Options.Templates.ScrollToTop.Button.Style");
        BindResource(scrollToTopButton, ToolTip.TipProperty, "Home.Option.BackToTop");

        // ShadowDepth 0 means the shadow is not offset, so Direction 270 has no visible effect,
        // and the 9-pixel blur spreads evenly around the button at 20 percent opacity.
        var shadowEffect = new DropShadowDirectionEffect
        {
            BlurRadius = 9,
            Direction = 270,
            Opacity = 0.2,
            ShadowDepth = 0,
        };
        // Source is set explicitly, so Foreground is read from itemsScrollToTopTransfer rather
        // than from the DataContext. The converter turns that brush into the Color the effect
        // needs, so any change to the TextBlock's Foreground recolours the shadow.
        shadowEffect.Bind(DropShadowEffectBase.ColorProperty, new ReflectionBinding("Foreground")
        {
            Source = itemsScrollToTopTransfer,
            Mode = BindingMode.OneWay,
            Converter = (IValueConverter?)StaticResource("SolidColorBrushToColorConverter"),
        });
        scrollToTopButton.Effect = shadowEffect;

        var scrollToTopIcon = new Path();
        BindResource(scrollToTopIcon, Path.DataProperty, "Geometrys.Icons.Home.Option.ScrollToTop");
        scrollToTopIcon.Theme = (ControlTheme?)StaticResource("Home.Options.TtemsScrollToTop.Path.Style");
        scrollToTopButton.Content = scrollToTopIcon;
        itemsScrollToTopPanel.Children.Add(scrollToTopButton);

        // Pager
        var pagerGrid = new Grid
        {
            Margin = new Thickness(28, 8, 28, 16),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        Grid.SetRow(pagerGrid, 3);
        // One IsPagerVisible flag shows or hides the whole pager, its buttons and its page text
        // alike.
        pagerGrid.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsPagerVisible") { Mode = BindingMode.OneWay });
        rootGrid.Children.Add(pagerGrid);

        var pagerPanel = new StackPanel { Orientation = Orientation.Horizontal };
        pagerGrid.Children.Add(pagerPanel);

        // Every element before the last carries a 12-pixel right gap. The last button passes
        // default, a zero Thickness, so the centred pager has no trailing space.
        pagerPanel.Children.Add(CreatePagerButton("FirstPageCommand", "Home.Option.Pager.First",
            "Geometrys.Icons.PrintPreview.Adjust.FirstItem", new Thickness(0, 0, 12, 0)));
        pagerPanel.Children.Add(CreatePagerButton("PreviousPageCommand", "Home.Option.Pager.Previous",
            "Geometrys.Icons.PrintPreview.Adjust.PreviousItem", new Thickness(0, 0, 12, 0)));

        var pageInfoText = new TextBlock
        {
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 14,
        };
        BindResource(pageInfoText, TextBlock.ForegroundProperty, "Panel.Header.Foreground");
        pageInfoText.Bind(TextBlock.TextProperty, new ReflectionBinding("PageInfoText") { Mode = BindingMode.OneWay });
        pagerPanel.Children.Add(pageInfoText);

        pagerPanel.Children.Add(CreatePagerButton("NextPageCommand", "Home.Option.Pager.Next",
            "Geometrys.Icons.PrintPreview.Adjust.NextItem", new Thickness(0, 0, 12, 0)));
        pagerPanel.Children.Add(CreatePagerButton("LastPageCommand", "Home.Option.Pager.Last",
            "Geometrys.Icons.PrintPreview.Adjust.LastItem", default));

        // Attaching the scope to the view makes the three registered names findable from it;
        // Complete then seals the scope.
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }
}
