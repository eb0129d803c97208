/*
 * Holds the height of one table row, which defaults to zero.
 */
namespace Norlenex.Document.Views.Elements.Tables;

public class TableRow
{
    public double Height { get; set; }
}
