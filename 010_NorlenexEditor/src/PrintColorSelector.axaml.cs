/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class PrintColorSelector : UserControl
{
    public PrintColorSelector()
    {
        InitializeComponent();
    }
}
