/*
 * Avalonia user control whose layout is defined in XAML markup.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class PolygonElementPropertysView : UserControl
{
    public PolygonElementPropertysView()
    {
        // Builds the XAML-defined content.
        InitializeComponent();
    }
}
