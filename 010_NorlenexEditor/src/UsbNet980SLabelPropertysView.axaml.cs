/*
 * Avalonia user control whose code-behind only loads its markup layout.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class UsbNet980SLabelPropertysView : UserControl
{
    public UsbNet980SLabelPropertysView()
    {
        // Builds the controls declared in the matching .axaml file.
        InitializeComponent();
    }
}
