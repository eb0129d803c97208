/*
 * Builds the resources this window needs: value converters, solid brushes, a template selector,
 * control themes, data templates, an items panel and an items-control template. Each method takes
 * an IServiceProvider and returns a newly built object on every call, with no state shared between
 * calls. The themes look up an existing theme through StaticResourceExtension and the same
 * provider, then add setters on top of it. The templates read the data item's Name through
 * reflection bindings, and the control template wires its parts to the templated control through
 * TemplateBindings.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Norlenex.Document.Views.Converters;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.Controls;
using norlenex.Editor.Converters;
using norlenex.Editor.TemplateSelectors;
using norlenex.Editor.ViewModels;
namespace norlenex.Editor;
public partial class NewLabelWindow : SimpleWindow
{
    private static class NewLabelWindowResources
    {
        public static object CreateBrushToColorConverter(IServiceProvider serviceProvider)
        {
            // Returns a fresh converter on every call, so no converter instance is shared between
            // resource lookups.
            return new SolidColorBrushToColorConverter();
        }
        public static object CreateLightBrush(IServiceProvider serviceProvider)
        {
            // FromUInt32 reads the value as packed 0xAARRGGBB, so the alpha channel is included in
            // the constant.
            return new SolidColorBrush { Color = Color.FromUInt32(4294111986u) };
        }
        public static object CreatePrinterSeriesTemplateSelector(IServiceProvider serviceProvider)
        {
            // The selector is set up with a member name and a target type, and nothing else is
            // configured here.
            return new TypeMemberTemplateSelector { TargetMemberName = "Name", TargetType = typeof(PrinterSeriesViewModel) };
        }
        public static object CreateDescTextTheme(IServiceProvider serviceProvider)
        {
            ControlTheme theme = new ControlTheme(typeof(TextBlock))
            {
                BasedOn = (ControlTheme)new StaticResourceExtension("TextBlock.Element.Property.Panel.Desc").ProvideValue(serviceProvider)
            };
            // Setters on a derived theme win over those in its BasedOn theme, so only the font
            // size changes and the base theme's other setters still apply.
            theme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12d));
            return theme;
        }
        public static object CreateHeaderTextTheme(IServiceProvider serviceProvider)
        {
            ControlTheme theme = new ControlTheme(typeof(TextBlock))
            {
                BasedOn = (ControlTheme)new StaticResourceExtension("TextBlock.Element.Property.Panel.Header").ProvideValue(serviceProvider)
            };
            // A dynamic resource keeps tracking its key, so the foreground follows later resource
            // changes, for example a theme switch, rather than being fixed when the theme is
            // built.
            theme.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                new DynamicResourceExtension("TabControl.Header.Foreground.UnChecked").ProvideValue(serviceProvider)));
            theme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 14d));
            return theme;
        }
        public static object CreatePrinterNamesConverter(IServiceProvider serviceProvider)
        {
            return new PrinterNamesJoinToStringConverter();
        }
        public static object CreateReverseBoolConverter(IServiceProvider serviceProvider)
        {
            return new ReverseBoolConverter();
        }
        public static object CreateAccentBrush(IServiceProvider serviceProvider)
        {
            return new SolidColorBrush { Color = Color.FromUInt32(4285030655u) };
        }
        public static object CreateTabControlTheme(IServiceProvider serviceProvider)
        {
            ControlTheme theme = new ControlTheme(typeof(TabControl))
            {
                BasedOn = (ControlTheme)new StaticResourceExtension(typeof(TabControl)).ProvideValue(serviceProvider)
            };
            // A zero thickness on all four sides removes the border that the base theme draws.
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty,
                new DynamicResourceExtension("Panel.Background.LightLight").ProvideValue(serviceProvider)));
            return theme;
        }
        public static object CreateColorButtonTheme(IServiceProvider serviceProvider)
        {
            ControlTheme theme = new ControlTheme(typeof(EasyColorButton))
            {
                BasedOn = (ControlTheme)new StaticResourceExtension("Home.Options.Pager.Button.Style").ProvideValue(serviceProvider)
            };
            // Width and height are both 22, giving a square button, and its corners are rounded by
            // 4 on each side.
            theme.Setters.Add(new Setter(Layoutable.WidthProperty, 22d));
            theme.Setters.Add(new Setter(Layoutable.HeightProperty, 22d));
            theme.Setters.Add(new Setter(EasyColorButton.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)));
            return theme;
        }
        public static object CreateNameGridTemplate(IServiceProvider serviceProvider)
        {
            Grid grid = new Grid();
            TextBlock nameText = new TextBlock
            {
                Margin = new Thickness(5d, 0d, 0d, 0d),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(nameText);
            // A reflection binding resolves Name at runtime on whatever object is the DataContext,
            // so it needs no compile-time knowledge of the item type.
            nameText.Bind(TextBlock.TextProperty, new ReflectionBindingExtension("Name").ProvideValue(serviceProvider));
            return grid;
        }
        public static object CreateNameTextTemplate(IServiceProvider serviceProvider)
        {
            TextBlock nameText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            nameText.Bind(TextBlock.TextProperty, new ReflectionBindingExtension("Name").ProvideValue(serviceProvider));
            return nameText;
        }
        public static object CreateHorizontalItemsPanel(IServiceProvider serviceProvider)
        {
            VirtualizingStackPanel panel = new VirtualizingStackPanel();
            // Template priority makes this the template's value, so a local value set on the panel
            // itself takes precedence over it.
            panel.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        }
        public static object CreateItemsControlTemplate(IServiceProvider serviceProvider)
        {
            Border border = new Border { Name = "Bd" };
            (serviceProvider?.GetService(typeof(INameScope)) as INameScope)?.Register("Bd", border);
            border.SetValue(Decorator.PaddingProperty, new Thickness(0d, 0d, 0d, 0d), BindingPriority.Template);
            // These TemplateBindings forward the templated control's own background, brush and
            // thickness, so whatever is set on the control shows on this border.
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue());
            border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue());
            border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue());
            border.SetValue(Layoutable.UseLayoutRoundingProperty, true, BindingPriority.Template);

            ScrollViewer scrollViewer = new ScrollViewer();
            border.Child = scrollViewer;
            scrollViewer.Bind(TemplatedControl.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue());
            scrollViewer.SetValue(ScrollViewer.AllowAutoHideProperty, true, BindingPriority.Template);
            scrollViewer.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
            // Auto shows a horizontal scrollbar only when the items are wider than the viewport,
            // and auto-hide lets it collapse while it is not in use.
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto, BindingPriority.Template);

            ItemsPresenter itemsPresenter = new ItemsPresenter();
            scrollViewer.Content = itemsPresenter;
            // The 17-unit bottom margin is added to the scroll extent, so the content area is 17
            // taller than the items themselves.
            itemsPresenter.SetValue(Layoutable.MarginProperty, new Thickness(0d, 0d, 0d, 17d), BindingPriority.Template);
            // The presenter uses whatever panel the control's ItemsPanel holds. A horizontal panel
            // such as the one CreateHorizontalItemsPanel returns only takes effect when it is
            // assigned there.
            itemsPresenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty).ProvideValue());
            itemsPresenter.Bind(Layoutable.UseLayoutRoundingProperty, new TemplateBinding(Layoutable.UseLayoutRoundingProperty).ProvideValue());
            return border;
        }
    }
}
