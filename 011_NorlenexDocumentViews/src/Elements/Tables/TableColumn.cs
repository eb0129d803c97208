/*
 * Holds the width of one table column, which defaults to zero.
 */
namespace Norlenex.Document.Views.Elements.Tables;

public class TableColumn
{
    public double Width { get; set; }
}
