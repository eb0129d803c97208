/*
 * Holds one table column's width, which starts at 0.
 */
namespace Norlenex.Documents.Elements.Tables
{
    public class TableColumn
    {
        public double Width { get; set; }
    }
}
