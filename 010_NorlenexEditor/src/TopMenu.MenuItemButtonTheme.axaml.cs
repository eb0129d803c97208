/*
 * Builds in code a control theme for EasyColorButton that layers menu-item colours and layout on
 * the shared panel button theme. Every brush is a dynamic resource lookup, so the button follows
 * later resource changes. The theme is only returned here, not applied, so the caller must attach
 * it to the buttons.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.Models;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views;
using norlenex.Languages;
using norlenex.util;
using System.Text.Json;
using System.Text.Json.Serialization;
using ToolBarControls.Avalonia;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

    public partial class TopMenu : ToolBarTray
{
    private ControlTheme CreateEasyColorButtonTheme()
    {
        // If the base lookup yields anything other than a ControlTheme, `as` gives null and the
        // theme has no base, so only the setters below apply.
        var theme = new ControlTheme(typeof(EasyColorButton))
        {
            BasedOn = this.FindResource("Panel.Theme.Button") as ControlTheme
        };

        // These base Foreground, Background and BorderBrush values are the plain state; the
        // state-specific properties set below take over per state.
        theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Tool.Button.Foreground")));
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("MenuItem.Button.Background")));
        theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("MenuItem.Button.Background")));

        // Checked, mouse-over and pressed all share one pressed foreground key, so those three
        // states look alike in text colour; only unchecked and disabled differ.
        theme.Setters.Add(new Setter(EasyColorButton.CheckedForegroundProperty, new DynamicResourceExtension("MenuItem.Button.Foreground.Pressed")));
        theme.Setters.Add(new Setter(EasyColorButton.UnCheckedForegroundProperty, new DynamicResourceExtension("Tool.Button.Foreground")));
        theme.Setters.Add(new Setter(EasyColorButton.MouseOverForegroundProperty, new DynamicResourceExtension("MenuItem.Button.Foreground.Pressed")));
        theme.Setters.Add(new Setter(EasyColorButton.PressedForegroundProperty, new DynamicResourceExtension("MenuItem.Button.Foreground.Pressed")));
        theme.Setters.Add(new Setter(EasyColorButton.DisableForegroundProperty, new DynamicResourceExtension("Tool.Button.Foreground.Disable")));

        // Checked, mouse-over and pressed share the same highlight background, while disabled has
        // its own key.
        theme.Setters.Add(new Setter(EasyColorButton.CheckedBackgroundProperty, new DynamicResourceExtension("MenuItem.Button.Background.MouseOver")));
        theme.Setters.Add(new Setter(EasyColorButton.UnCheckedBackgroundProperty, new DynamicResourceExtension("MenuItem.Button.Background")));
        theme.Setters.Add(new Setter(EasyColorButton.MouseOverBackgroundProperty, new DynamicResourceExtension("MenuItem.Button.Background.MouseOver")));
        theme.Setters.Add(new Setter(EasyColorButton.PressedBackgroundProperty, new DynamicResourceExtension("MenuItem.Button.Background.MouseOver")));
        theme.Setters.Add(new Setter(EasyColorButton.DisableBackgroundProperty, new DynamicResourceExtension("MenuItem.Button.Background.Disable")));

        // Each border key matches the background key of the same state, so the border takes the
        // fill colour in every state.
        theme.Setters.Add(new Setter(EasyColorButton.CheckedBorderBrushProperty, new DynamicResourceExtension("MenuItem.Button.Background.MouseOver")));
        theme.Setters.Add(new Setter(EasyColorButton.UnCheckedBorderBrushProperty, new DynamicResourceExtension("MenuItem.Button.Background")));
        theme.Setters.Add(new Setter(EasyColorButton.MouseOverBorderBrushProperty, new DynamicResourceExtension("MenuItem.Button.Background.MouseOver")));
        theme.Setters.Add(new Setter(EasyColorButton.PressedBorderBrushProperty, new DynamicResourceExtension("MenuItem.Button.Background.MouseOver")));
        theme.Setters.Add(new Setter(EasyColorButton.DisableBorderBrushProperty, new DynamicResourceExtension("MenuItem.Button.Background.Disable")));

        // These values are fixed rather than resource-backed, so they do not change with the
        // theme.
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 12d));
        theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
        // With a height of 40 and the 10 top and 10 bottom content margin below, 40 - 10 - 10 = 20
        // units remain for the 12-size text.
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 40d));
        // Thickness takes left, top, right, bottom, giving 20 on each side and 10 above and below.
        theme.Setters.Add(new Setter(EasyColorButton.ContentMarginProperty, new Thickness(20, 10, 20, 10)));
        theme.Setters.Add(new Setter(EasyColorButton.CornerRadiusProperty, new CornerRadius(4)));
        theme.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));

        // Binds the tooltip one way to the button's own Content through a self-relative binding,
        // so a string content such as a menu label also appears as its tooltip and follows later
        // changes.
        theme.Setters.Add(new Setter(ToolTip.TipProperty, new ReflectionBinding("Content")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.Self),
            Mode = BindingMode.OneWay
        }));

        return theme;
    }
}
