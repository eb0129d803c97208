/*
 * Avalonia user control whose content is defined in its XAML markup.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class TableCellPropertysView : UserControl
{
    public TableCellPropertysView()
    {
        // Builds the XAML-defined children.
        InitializeComponent();
    }
}
