/*
 * Text element placed by Row and Column that spans one row and one column unless changed.
 */
using Norlenex.Document.Views.DataBindings;

namespace Norlenex.Document.Views.Elements.Tables;

public class TableCell : TextElement
{
    public TableCell()
    {
        RowSpan = 1;
        ColumnSpan = 1;

    }
    public int Row { get; set; }
    public int Column { get; set; }
    public int RowSpan { get; set; }
    public int ColumnSpan { get; set; }
    
    
}
