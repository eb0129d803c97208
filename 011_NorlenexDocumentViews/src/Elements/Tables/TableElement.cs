/*
 * Table kept as a flat list of cells, each carrying its own position and spans, plus column
 * widths, row heights and a border thickness that defaults to 1.
 */
using System.Collections.Generic;

using Norlenex.Document.Views.DataBindings;
using Norlenex.Documents.Elements.Tables;

namespace Norlenex.Document.Views.Elements.Tables;

public class TableElement : DocumentElement
{

    public TableElement()
    {
        Cells = [];
        Columns = [];
        Rows = [];
        BorderThickness = 1;
    }

    public List<TableCell> Cells { get; set; }
    public List<TableColumn> Columns { get; set; }
    public List<TableRow> Rows { get; set; }
    public double BorderThickness { get; set; }
    
    public BorderType BorderType { get; set; }

    /// <summary>
    /// Factory for new cells, which subclasses override to supply their own cell type.
    /// </summary>
    public virtual TableCell NewCell()
    {
        return new TableCell();
    }
}
