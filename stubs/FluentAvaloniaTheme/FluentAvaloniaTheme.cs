// Stand-in for FluentAvaloniaUI's FluentAvaloniaTheme and Flyout (not served for Avalonia 11):
// the theme is Avalonia's own Fluent theme; Flyout is Avalonia's flyout under the name that
// App.axaml's styles give as their data type.
namespace FluentAvalonia.UI.Controls
{
    public class FluentAvaloniaTheme : Avalonia.Themes.Fluent.FluentTheme
    {
    }

    public class Flyout : Avalonia.Controls.Flyout
    {
    }
}
