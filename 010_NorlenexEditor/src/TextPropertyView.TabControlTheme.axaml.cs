/*
 * Builds a TabControl theme in code for the text property view, with no markup involved.
 * CreateTabControlTheme sets default appearance through dynamic resources and installs
 * BuildTabControlTemplate as the template factory. That factory assembles a row of tab headers
 * above a rounded panel that shows the selected item. A nested style swaps the foreground resource
 * while the control is disabled.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Norlenex.Document.Views.Controls;

namespace norlenex.Editor;

public partial class TextPropertyView : UserControl
{
    private static ControlTheme CreateTabControlTheme()
    {
        var theme = new ControlTheme(typeof(TabControl));
        // Dynamic resource references are resolved against the control's resource scope at
        // runtime, so changing those resources restyles existing tabs.
        theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TabControl.Content.Foreground.Light")));
        theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("TabControl.Content.Background")));
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("TabControl.Content.Background")));
        theme.Setters.Add(new Setter(TabControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
        theme.Setters.Add(new Setter(TabControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch));
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 14d));
        theme.Setters.Add(new Setter(TabControl.TabStripPlacementProperty, Dock.Top));
        // FuncControlTemplate calls BuildTabControlTemplate once for each TabControl that applies
        // the template, so every instance gets its own visual tree.
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<TabControl>(BuildTabControlTemplate)));

        // Nesting targets the themed TabControl itself, so this setter applies only while it has
        // the :disabled pseudo-class.
        var disabledStyle = new Style(x => x.Nesting().Class(":disabled"));
        disabledStyle.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TabControl.Content.Foreground.Disable")));
        theme.Children.Add(disabledStyle);

        return theme;
    }

    /// <summary>
    /// The scope is the template's name scope; registering names there lets the templated
    /// TabControl locate parts such as PART_SelectedContentHost.
    /// </summary>
    private static Control BuildTabControlTemplate(TabControl control, INameScope scope)
    {
        var headerPanel = new ItemsPresenter
        {
            Name = "HeaderPanel",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ClipToBounds = false,
            ZIndex = 1,
            ItemsPanel = new FuncTemplate<Panel?>(() => new UniformGrid { ClipToBounds = false, Rows = 1 })
        }.RegisterInNameScope(scope);
        Grid.SetRow(headerPanel, 0);

        var contentHost = new ContentPresenter { Name = "PART_SelectedContentHost" }.RegisterInNameScope(scope);
        // The control's Padding becomes the inner margin around the content; this theme sets it to
        // 0.
        contentHost.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty), BindingPriority.Template);
        // The presenter shows the selected item, rendered through the TabControl's
        // ContentTemplate.
        contentHost.Bind(ContentPresenter.ContentProperty, new TemplateBinding(SelectingItemsControl.SelectedItemProperty), BindingPriority.Template);
        contentHost.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(TabControl.ContentTemplateProperty), BindingPriority.Template);

        var contentPanel = new ClippedBorder
        {
            Name = "ContentPanel",
            Margin = new Thickness(0, -1, 0, 0),
            CornerRadius = new CornerRadius(5),
            Child = contentHost
        }.RegisterInNameScope(scope);
        Grid.SetRow(contentPanel, 1);
        Grid.SetColumn(contentPanel, 0);
        // Background and border use the same resource, so the border blends into the fill.
        contentPanel.Bind(Border.BackgroundProperty, new DynamicResourceExtension("TabControl.Content.Background"));
        contentPanel.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("TabControl.Content.Background"));
        contentPanel.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty), BindingPriority.Template);
        KeyboardNavigation.SetTabIndex(contentPanel, 2);
        KeyboardNavigation.SetTabNavigation(contentPanel, KeyboardNavigationMode.Local);

        var grid = new Grid { ClipToBounds = false };
        KeyboardNavigation.SetTabNavigation(grid, KeyboardNavigationMode.Local);
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        // The second column is zero pixels wide, so all content effectively lives in column 0.
        grid.ColumnDefinitions.Add(new ColumnDefinition(0, GridUnitType.Pixel));
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        // Row 0 sizes to the headers and row 1 takes all remaining height.
        grid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
        grid.Children.Add(headerPanel);
        grid.Children.Add(contentPanel);

        // Both brushes have alpha 0, making this outer border invisible. Its role is to supply the
        // matching 5-pixel corner radius.
        return new ClippedBorder
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0),
            ClipToBounds = false,
            CornerRadius = new CornerRadius(5),
            Child = grid
        };
    }
}
