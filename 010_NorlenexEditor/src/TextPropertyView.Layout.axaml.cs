/*
 * Builds the view's tree in code: a header with title text and separator, then a tab control over
 * data binding types, with names registered in a local name scope.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Styling;
using norlenex.Editor.Converters;
using norlenex.Editor.TemplateSelectors;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class TextPropertyView : UserControl
{
    /// <summary>
    /// When false, the header panel is hidden. Defaults to true.
    /// </summary>
    public static readonly StyledProperty<bool> IsShowHeaderTextProperty =
        AvaloniaProperty.Register<TextPropertyView, bool>(nameof(IsShowHeaderText), defaultValue: true);
    public bool IsShowHeaderText { get => GetValue<bool>(IsShowHeaderTextProperty); set => SetValue(IsShowHeaderTextProperty, value); }

    internal TextBlock mainText1;

    public TextPropertyView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Resources is assigned before the FindResource lookups so that they can also see these
    /// entries.
    /// </summary>
    private void InitializeComponent()
    {
        Name = "_this";

        var resources = new ResourceDictionary();
        var enumTemplateSelector = new EnumTemplateSelector();
        enumTemplateSelector.Bind(EnumTemplateSelector.TargetProperty, new ReflectionBinding { Source = this });
        resources.Add("EnumToDataTemplateConverter", enumTemplateSelector);
        resources.Add("EnumToResourceConverter", new EnumToResourceConverter());
        resources.Add("IsFirstItemInItemsControlConverter", new IsFirstItemInItemsControlConverter());
        resources.Add("IsLastItemInItemsControlConverter", new IsLastItemInItemsControlConverter());
        AddDataBindingResources(resources);
        Resources = resources;

        var rootPanel = new StackPanel { Margin = new Thickness(0) };

        var headerPanel = new StackPanel();
        headerPanel.Bind(IsVisibleProperty, new ReflectionBinding(nameof(IsShowHeaderText))
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            Mode = BindingMode.OneWay
        });

        var titlePanel = new StackPanel();
        titlePanel.Bind(IsVisibleProperty, new ReflectionBinding("ShowTitle") { Mode = BindingMode.OneWay });

        mainText1 = new TextBlock { Name = "mainText1", Margin = new Thickness(0) };
        mainText1.Bind(TextBlock.TextProperty, mainText1.GetResourceObservable("DataBinding.InputContent"));
        mainText1.Theme = this.FindResource("TextBlock.Element.Property.Panel.Header") as ControlTheme;
        titlePanel.Children.Add(mainText1);

        var separator = new Rectangle
        {
            Height = 1,
            Margin = new Thickness(0, 7, 0, 10),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            StrokeThickness = 0
        };
        separator.Bind(Shape.FillProperty, separator.GetResourceObservable("Separator.Foreground.LightLight"));
        titlePanel.Children.Add(separator);

        headerPanel.Children.Add(titlePanel);
        rootPanel.Children.Add(headerPanel);

        var dataBindingTabs = new TabControl
        {
            ItemContainerTheme = this.FindResource("TabItem.DataBindings.Style") as ControlTheme
        };
        dataBindingTabs.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("DataBindingTypes"));
        dataBindingTabs.Bind(SelectingItemsControl.SelectedItemProperty, new ReflectionBinding("DataBindingType"));
        dataBindingTabs.Theme = this.FindResource("TabControl.DataBindings.Style") as ControlTheme;
        dataBindingTabs.ItemTemplate = CreateItemTemplate();
        dataBindingTabs.ContentTemplate = CreateDataBindingContentTemplate();
        rootPanel.Children.Add(dataBindingTabs);

        Content = rootPanel;

        var nameScope = new NameScope();
        nameScope.Register("_this", this);
        nameScope.Register("mainText1", mainText1);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

}
