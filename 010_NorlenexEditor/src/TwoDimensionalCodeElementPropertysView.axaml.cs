/*
 * Code-behind for an Avalonia user control whose content comes from its XAML.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class TwoDimensionalCodeElementPropertysView : UserControl
{
    public TwoDimensionalCodeElementPropertysView()
    {
        // Builds the XAML-defined content; named child controls exist only after this.
        InitializeComponent();
    }
}
