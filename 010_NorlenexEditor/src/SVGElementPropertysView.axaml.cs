/*
 * Avalonia user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor;

public partial class SVGElementPropertysView : UserControl
{
    public SVGElementPropertysView()
    {
        InitializeComponent();
    }
}
