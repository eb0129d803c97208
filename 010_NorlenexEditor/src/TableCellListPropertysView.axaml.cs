/*
 * Avalonia user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;
namespace norlenex.Editor;
/// TableCellListPropertysView.xaml
public partial class TableCellListPropertysView : UserControl
{
    public TableCellListPropertysView()
    {
        InitializeComponent();
    }
}
