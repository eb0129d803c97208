/*
 * Avalonia user control whose visual content comes from its paired markup.
 */
using Avalonia.Controls;

namespace Norlenex.Document.Views;

public partial class TableCellView : UserControl
{
    public TableCellView()
    {
        // Loads the markup-defined layout; must run before child controls exist.
        InitializeComponent();
    }
}
