/*
 * Builds this window's resources in code rather than markup: value converters, a window-wide font
 * style, data templates for the home and label view models, a selector that picks between those
 * templates, title-menu control themes, and a language list item template. Order matters, because
 * several entries are read back with FindResource while later entries are built. The `as` casts
 * turn any lookup that finds nothing into a null property value. The two menu themes are chained:
 * the Menu theme points its items at the MenuItem theme registered just before it.
 */
using System;
using System.ComponentModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core.Plugins;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Reactive;
using Avalonia.Styling;

using Norlenex.Document.Views.Converters;
using norlenex.Editor.Controls;
using norlenex.Editor.Converters;
using norlenex.Editor.TemplateSelectors;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Home;
using norlenex.Editor.Views.Home;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor.Views;

public partial class MainWindow : CustomWindow
{
    private void InitializeResources()
    {
        Resources["ReverseBoolConverter"] = new ReverseBoolConverter();
        Resources["BooleansConditionMultiConverter"] = new BooleansConditionMultiConverter();
        Resources["CustomBoolToVisibilityConverter"] = new CustomBoolToVisibilityConverter();
        Resources["LanguageToBitmapImageConverter"] = new LanguageToBitmapImageConverter();

        // Applies one fixed font family to every Window through a type-selector style added to
        // this window's Styles.
        Styles.Add(new Style(x => x.OfType<Window>())
        {
            Setters = { new Setter(TemplatedControl.FontFamilyProperty, new FontFamily("微软雅黑")) }
        });

        // Each template builds a fresh view on every use, so no view instance is shared between
        // view models.
        Resources["HomeViewModelTemplate"] = new FuncDataTemplate<HomeViewModel>((_, _) => new HomeView());
        Resources["LabelViewModelTemplate"] = new FuncDataTemplate<LabelViewModel>((_, _) => new LabelEditView());

        // This must come after the two templates are registered, since FindResource resolves them
        // here; a missing key leaves the selector property null because of the as cast.
        Resources["MainWindowViewModelTemplateSelector"] = new MainWindowViewModelTemplateSelector
        {
            HomeTemplate = this.FindResource("HomeViewModelTemplate") as IDataTemplate,
            LabelTemplate = this.FindResource("LabelViewModelTemplate") as IDataTemplate
        };

        // Builds on a MenuItem theme stored under TitleMenu.Menu.ItemContainerStyle, which must
        // already be resolvable from this window when this line runs.
        Resources["TitleMenu.MenuItem.Style"] = new ControlTheme(typeof(MenuItem))
        {
            BasedOn = this.FindResource("TitleMenu.Menu.ItemContainerStyle") as ControlTheme
        };

        // Looking up typeof(Menu) finds the theme keyed by the Menu type, so the title menu keeps
        // that template and only overrides the setters added below.
        var menuTheme = new ControlTheme(typeof(Menu))
        {
            BasedOn = this.FindResource(typeof(Menu)) as ControlTheme
        };
        // Dynamic resources keep these brushes tied to their keys, so a later change to
        // Menu.Button.Background or Menu.Button.Foreground restyles the menu; the border reuses
        // the background key so it blends in.
        menuTheme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Menu.Button.Background")));
        menuTheme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Menu.Button.Background")));
        menuTheme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
        menuTheme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Menu.Button.Foreground")));
        menuTheme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0)));
        // This depends on the MenuItem theme registered above, so it must stay after it.
        menuTheme.Setters.Add(new Setter(ItemsControl.ItemContainerThemeProperty, this.FindResource("TitleMenu.MenuItem.Style")));
        Resources["TitleMenu.Menu.Style"] = menuTheme;

        // The factory runs once per item, giving each language its own control tree, since one
        // control cannot sit under two parents.
        Resources["LanguageItemTemplate"] = new FuncDataTemplate<object>((_, _) => BuildLanguageItem());
    }

    private Control BuildLanguageItem()
    {
        // A transparent background makes the whole grid hit-testable, not only the areas covered
        // by the flag and the text.
        var grid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MaxWidth = 150 });

        var flag = new Image { Width = 20, Height = 20 };
        Grid.SetColumn(flag, 0);
        // Binds to the item itself rather than to one of its properties; the converter maps that
        // item to the flag image.
        flag.Bind(Image.SourceProperty, new ReflectionBinding(".")
        {
            Converter = this.FindResource("LanguageToBitmapImageConverter") as IValueConverter,
            Mode = BindingMode.OneWay
        });
        grid.Children.Add(flag);

        var name = new TextBlock
        {
            Margin = new Thickness(9, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(name, 2);
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        // The tooltip repeats the name so the full text stays readable when the ellipsis trims it.
        name.Bind(ToolTip.TipProperty, new ReflectionBinding("Name"));
        grid.Children.Add(name);

        return grid;
    }
}
