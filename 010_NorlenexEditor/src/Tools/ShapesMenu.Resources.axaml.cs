/*
 * Builds two control themes and one converter in code for the popup, each theme wrapping a base
 * theme looked up by resource key. Because FindResource runs when each theme is created, the named
 * resources must be reachable from this popup then; a missing key leaves BasedOn null through the
 * "as" cast.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.Converters;

namespace norlenex.Editor.Tools;

public partial class ShapesMenu : Popup {

	private ControlTheme CreateColorButtonTheme() {
		var theme = new ControlTheme {
			BasedOn = this.FindResource("ToolBar.Menu.Button") as ControlTheme,
			TargetType = typeof(EasyColorButton)
		};
		// The alpha byte is zero, so the background is transparent.
		theme.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
		theme.Add(new Setter(Layoutable.WidthProperty, 21d));
		theme.Add(new Setter(Layoutable.HeightProperty, 21d));
		theme.Add(new Setter(Layoutable.MarginProperty, new Thickness(7d, 7d, 7d, 7d)));
		theme.Add(new Setter(EasyColorButton.ContentMarginProperty, new Thickness(1d, 1d, 1d, 1d)));
		return theme;
	}

	/// <summary>
	/// Returns a new converter instance on every call.
	/// </summary>
	private static SolidColorBrushToColorConverter CreateBrushToColorConverter() => new SolidColorBrushToColorConverter();

	private ControlTheme CreateHeaderTextTheme() {
		var theme = new ControlTheme {
			BasedOn = this.FindResource("DefaultTextBlockStyle") as ControlTheme,
			TargetType = typeof(TextBlock)
		};
		// A dynamic resource re-reads the brush when the resource changes instead of fixing it at
		// theme creation.
		theme.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Panel.Header.Foreground.Deep")));
		theme.Add(new Setter(TextBlock.FontSizeProperty, 14d));
		theme.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
		theme.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
		theme.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
		theme.Add(new Setter(Layoutable.MarginProperty, new Thickness(0d, 1d, 0d, 1d)));
		return theme;
	}
}
