/*
 * Avalonia user control whose constructor only loads its layout from markup.
 */
using Avalonia.Controls;
using Avalonia;

namespace norlenex.Editor;

public partial class CommonLabelPropertysView : UserControl
{
    public CommonLabelPropertysView()
    {
        InitializeComponent();
    }
}
