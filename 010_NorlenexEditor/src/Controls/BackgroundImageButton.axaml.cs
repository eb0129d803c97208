/*
 * Avalonia user control whose code-behind only builds its XAML-defined content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;


namespace norlenex.Editor.Controls;


public partial class BackgroundImageButton :UserControl
{
    public BackgroundImageButton()
    { 
        // Loads the paired markup; without it the control renders empty.
        InitializeComponent();
    }
}
