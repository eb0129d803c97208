/*
 * Builds in code, without XAML, a ControlTheme for TabItem and the visual tree it uses.
 * CreateTabItemTheme sets the resting look through setters, attaches the template from
 * CreateTabItemTemplate, and adds nested styles for the pointer-over, selected and disabled
 * states. Those nested styles reach into the template by the names "mainBorder" and
 * "contentPresenter", which the template registers, so both sides must keep the same names.
 * Colours come from dynamic resource keys, so they follow resource changes at runtime.
 */
using System.Linq;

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
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;

using norlenex.util;

namespace norlenex.Editor
{
    public partial class TextPropertyView : UserControl
    {

        /// <summary>
        /// タブ項目のコントロールテーマを作成する
        /// </summary>
        private static ControlTheme CreateTabItemTheme()
        {
            var theme = new ControlTheme(typeof(TabItem));
            // The border brush uses the same key as the background, and the thickness is zero, so
            // no separate border line shows.
            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("TabControl.Header.Background.UnChecked")));
            theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("TabControl.Header.Background.UnChecked")));
            theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TabControl.Header.Foreground.UnChecked")));
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            // A 3-pixel margin on the left and right leaves a 6-pixel gap between neighbouring
            // tabs.
            theme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(3, 0, 3, 0)));
            theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, 0)));
            theme.Setters.Add(new Setter(Layoutable.HeightProperty, 28d));
            theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            theme.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 14d));
            theme.Setters.Add(new Setter(Visual.ClipToBoundsProperty, false));
            // Each call to this method builds a new template instance.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, CreateTabItemTemplate()));

            // マウスオーバー時
            var pointerOverStyle = new Style
            {
                Selector = Selectors.Nesting(null).Class(":pointerover").Template().OfType<Border>().Name("mainBorder")
            };
            // This targets the template's border directly rather than the TabItem's Background
            // property, so the hover colour lands only on mainBorder.
            pointerOverStyle.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TabControl.Header.Background.Checked")));
            theme.Children.Add(pointerOverStyle);

            // 選択時
            var selectedStyle = new Style
            {
                Selector = Selectors.Nesting(null).Class(":selected")
            };
            // The TabItem's Background flows to mainBorder through the template binding, and the
            // next style also sets mainBorder's background to the same key.
            selectedStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("TabControl.Content.Background")));
            selectedStyle.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TabControl.Header.Foreground.Checked")));
            // The -1 bottom margin lets the selected tab overlap the area below it by one pixel,
            // and ZIndex 1 draws it above its neighbours.
            selectedStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(3, 0, 3, -1)));
            selectedStyle.Setters.Add(new Setter(Visual.ZIndexProperty, 1));
            theme.Children.Add(selectedStyle);

            var selectedBorderStyle = new Style
            {
                Selector = Selectors.Nesting(null).Class(":selected").Template().OfType<Border>().Name("mainBorder")
            };
            selectedBorderStyle.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TabControl.Content.Background")));
            // This repeats the template's own radius, so the selected tab keeps rounded top
            // corners and square bottom corners.
            selectedBorderStyle.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(5, 5, 0, 0)));
            theme.Children.Add(selectedBorderStyle);

            // 無効時
            var disabledStyle = new Style
            {
                Selector = Selectors.Nesting(null).Class(":disabled").Template().OfType<ContentPresenter>().Name("contentPresenter")
            };
            // Only the header content is dimmed, so the border's background keeps full opacity on
            // a disabled tab.
            disabledStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.56));
            theme.Children.Add(disabledStyle);

            return theme;
        }

        /// <summary>
        /// タブ項目のテンプレートを作成する
        /// </summary>
        private static IControlTemplate CreateTabItemTemplate()
        {
            // The factory builds a fresh tree for each TabItem that applies the template, with a
            // border as the root and a presenter inside it.
            return new FuncControlTemplate<TabItem>((tabItem, scope) =>
            {
                var mainBorder = new Border
                {
                    Name = "mainBorder",
                };
                // Registering the name in the scope lets the theme's selectors that use
                // .Name("mainBorder") match this element.
                scope.Register("mainBorder", mainBorder);
                // These bindings run at Template priority and pass the TabItem's padding, brushes
                // and thickness through to the border.
                mainBorder.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty), BindingPriority.Template);
                mainBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
                mainBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty), BindingPriority.Template);
                mainBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty), BindingPriority.Template);
                mainBorder.SetValue(Visual.ClipToBoundsProperty, false, BindingPriority.Template);
                // Only the top corners are rounded, so the bottom edge stays flat where the tab
                // meets the area below.
                mainBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(5, 5, 0, 0), BindingPriority.Template);

                var contentPresenter = new ContentPresenter();
                mainBorder.Child = contentPresenter;
                contentPresenter.Name = "contentPresenter";
                scope.Register("contentPresenter", contentPresenter);
                contentPresenter.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                contentPresenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                // The presenter shows the item's Header and HeaderTemplate, so the item's Content
                // is not shown in this tree.
                contentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(HeaderedContentControl.HeaderProperty), BindingPriority.Template);
                contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(HeaderedContentControl.HeaderTemplateProperty), BindingPriority.Template);
                // The presenter is not focusable, so keyboard focus stays on the TabItem itself.
                contentPresenter.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
                // With this set, an underscore in header text marks an access key instead of
                // showing as a plain character.
                contentPresenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true, BindingPriority.Template);

                return mainBorder;
            });
        }
    }
}
