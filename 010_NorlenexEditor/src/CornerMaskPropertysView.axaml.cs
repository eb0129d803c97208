/*
 * Avalonia user control whose layout is defined in its paired XAML.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class CornerMaskPropertysView : UserControl
{
    public CornerMaskPropertysView()
    {
        // Builds the control's content from the XAML markup.
        InitializeComponent();
    }
}
