namespace Norlenex.Documents.Elements.Tables
{
    /// <summary>
    /// 表格单元格
    /// </summary>
    public class TableCell : TextElement
    {
        /// <summary>
        /// A cell spans one row and one column unless set otherwise; Row and Column default to 0.
        /// </summary>
        public TableCell()
        {
            RowSpan = 1;
            ColumnSpan = 1;
        }

        /// <summary>
        /// 行
        /// </summary>
        public int Row { get; set; }
        /// <summary>
        /// Column index of the cell, counted the same way as Row.
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// 跨行
        /// </summary>
        public int RowSpan { get; set; }

        /// <summary>
        /// 跨列
        /// </summary>
        public int ColumnSpan { get; set; }
    }
}
