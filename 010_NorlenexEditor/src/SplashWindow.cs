/*
 * Splash window; its layout and content come from the paired XAML markup.
 */
namespace norlenex.Editor;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        // Builds the XAML-defined controls; nothing in the window exists before this.
        InitializeComponent();
    }
}
