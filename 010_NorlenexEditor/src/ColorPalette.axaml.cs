/*
 * Avalonia palette control whose constructor only loads its markup-declared layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace norlenex.Editor;

public partial class ColorPalette : UserControl
{
    public ColorPalette()
    {
        // Builds the child controls declared in the paired markup file.
        InitializeComponent();
    }
}
