/*
 * Builds the resources and control themes that ConnectedPrinterView uses: a theme-variant
 * dictionary, converter and template-selector instances, and two control themes for a colour combo
 * box and a tip text box. Each factory returns a new object on every call. The two themes base
 * themselves on existing themes, which FindStaticResource looks up first through this control and
 * then through the application. The tip text box theme gets its tree from
 * CreateTipTextBoxTemplate. It then adds a nested style that reveals the template's TipLabel while
 * the box is empty.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Norlenex.Templates;
using norlenex.Editor;
using norlenex.Editor.ViewModels.Home;
using norlenex.Languages;
using norlenex.Util;
using norlenex.Print;
using norlenex.Editor.Controls;
using norlenex.Editor.Converters;
using Norlenex.Document.Views.Converters;
using norlenex.Editor.TemplateSelectors;
namespace norlenex.Editor.Views.Home;
public partial class ConnectedPrinterView : UserControl
{

    
    private object? FindStaticResource(object key)
    {
        // Falls back to application resources when this control cannot resolve the key. Returns
        // null when neither has it (Avalonia's FindResource gives UnsetValue, not null, for a
        // missing key, so it never fell back and the printer box's theme had no base).
        if (this.TryFindResource(key, out var value))
            return value;
        // If Application.Current is null, the result is null without a second lookup.
        return Application.Current != null && Application.Current.TryFindResource(key, out value) ? value : null;
    }

    /// <summary>
    /// Keying by theme variant lets a dynamic ControlTextBrush lookup, such as the one in
    /// CreateTabControlTheme, switch colour when the active variant changes.
    /// </summary>
    private static ResourceDictionary CreateThemeResources()
    {
        var resources = new ResourceDictionary();
        // Each theme variant supplies its own ControlTextBrush: black for Light and white for
        // Dark.
        resources.ThemeDictionaries.Add(ThemeVariant.Light, new ResourceDictionary
        {
            ["ControlTextBrush"] = new SolidColorBrush(Color.FromUInt32(0xFF000000))
        });
        resources.ThemeDictionaries.Add(ThemeVariant.Dark, new ResourceDictionary
        {
            ["ControlTextBrush"] = new SolidColorBrush(Color.FromUInt32(0xFFFFFFFF))
        });
        return resources;
    }

    /// <summary>
    /// Each call gives a fresh converter, so resources built from these factories never share one
    /// instance.
    /// </summary>
    private static MultiParamUnionConverter CreateMultiParamUnionConverter()
    {
        return new MultiParamUnionConverter();
    }

    private static BoolEnumConverter CreateBoolEnumConverter()
    {
        return new BoolEnumConverter();
    }

    private static MultiConditionConverter CreateMultiConditionConverter()
    {
        return new MultiConditionConverter();
    }

    private static TypeMemberTemplateSelector CreatePrinterTemplateSelector()
    {
        // Set up for IPrinter items, keyed on their DisplayName member.
        return new TypeMemberTemplateSelector
        {
            TargetMemberName = "DisplayName",
            TargetType = typeof(IPrinter)
        };
    }

    /// <summary>
    /// This is an instance method because FindStaticResource searches from this control. If the
    /// base key is missing or is not a ControlTheme, the as-cast leaves BasedOn null, and only the
    /// setters below apply.
    /// </summary>
    private ControlTheme CreateColorComboBoxTheme()
    {
        var theme = new ControlTheme(typeof(EasyColorComboBox))
        {
            BasedOn = FindStaticResource("Element.Property.ComboBox") as ControlTheme
        };
        // Setters use dynamic resources so the brushes follow theme switches. Borders and hover
        // states share Input.Background, so they blend into the fill.
        theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Input.Foreground.Deep")));
        theme.Setters.Add(new Setter(EasyColorComboBox.ExpandForegroundProperty, new DynamicResourceExtension("Input.Foreground.Deep")));
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Input.Background")));
        theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Input.Background")));
        theme.Setters.Add(new Setter(EasyColorComboBox.ExpandBackgroundProperty, new DynamicResourceExtension("Input.Background")));
        theme.Setters.Add(new Setter(EasyColorComboBox.EditableBackgroundProperty, new DynamicResourceExtension("Input.Background")));
        theme.Setters.Add(new Setter(EasyColorComboBox.MouseOverBackgroundProperty, new DynamicResourceExtension("Input.Background")));
        theme.Setters.Add(new Setter(EasyColorComboBox.ExpandBorderBrushProperty, new DynamicResourceExtension("Input.Background")));
        theme.Setters.Add(new Setter(EasyColorComboBox.EditableBorderBrushProperty, new DynamicResourceExtension("Input.Background")));
        theme.Setters.Add(new Setter(EasyColorComboBox.MouseOverBorderBrushProperty, new DynamicResourceExtension("Input.Background")));
        // This radius of 5 matches the corner radius of the tip text box border.
        theme.Setters.Add(new Setter(EasyColorComboBox.CornerRadiusProperty, new CornerRadius(5)));
        // Fixed height of 32, with the width held between 130 and 180.
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 32d));
        theme.Setters.Add(new Setter(Layoutable.MaxWidthProperty, 180d));
        theme.Setters.Add(new Setter(Layoutable.MinWidthProperty, 130d));
        return theme;
    }

    /// <summary>
    /// BasedOn follows the same rule as the combo box theme: it is null when TagAsTipTextBoxStyle
    /// cannot be resolved as a ControlTheme.
    /// </summary>
    private ControlTheme CreateTipTextBoxTheme()
    {
        var theme = new ControlTheme(typeof(TextBox))
        {
            BasedOn = FindStaticResource("TagAsTipTextBoxStyle") as ControlTheme
        };
        theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Panel.Header.Foreground")));
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Input.Background")));
        theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Input.Background")));
        // With zero thickness, the border brush has no visible effect. It is still set to the fill
        // colour, like the combo box borders.
        theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(5)));
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 14d));
        // The template binds both the tip label and the text presenter to these alignments and to
        // the padding of 5. The tip and the typed text therefore start at the same top-left point.
        theme.Setters.Add(new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Top));
        theme.Setters.Add(new Setter(TextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
        // The template copies this value onto its PART_ContentHost scroll viewer, so the box never
        // shows a vertical scrollbar.
        theme.Setters.Add(new Setter(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled));
        // This template creates TipLabel hidden at template priority, so it stays hidden until the
        // style below overrides it.
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, CreateTipTextBoxTemplate()));

        // While the text is empty the :empty pseudo-class shows the ContentControl named TipLabel
        // in the template. Otherwise its visibility comes from the template.
        var emptyTipStyle = new Style(x => x.Nesting().Class(":empty").Template().OfType<ContentControl>().Name("TipLabel"));
        // A style setter outranks the template-priority false set inside the template. This value
        // therefore wins only while :empty applies, and the tip hides again once text is typed.
        emptyTipStyle.Setters.Add(new Setter(Visual.IsVisibleProperty, true));
        theme.Children.Add(emptyTipStyle);
        return theme;
    }
}
