/*
 * A table element that keeps its cells, column widths and row heights in three separate lists, all
 * empty at first, along with a border thickness of 1 and a border type. Each cell carries its own
 * Row, Column and span values.
 */
using System.Collections.Generic;

namespace Norlenex.Documents.Elements.Tables
{
    public class TableElement : DocumentElement
    {
        public TableElement()
        {
            Cells = new List<TableCell>();
            Columns = new List<TableColumn>();
            Rows = new List<TableRow>();
            BorderThickness = 1;
        }

        /// <summary>
        /// 表格单元格集合
        /// </summary>
        public List<TableCell> Cells
        {
            get;
            set;
        }

        public List<TableColumn> Columns
        {
            get;
            set;
        }

        public List<TableRow> Rows
        {
            get;
            set;
        }

        /// <summary>
        /// 表格边框厚度
        /// </summary>
        public double BorderThickness
        {
            get;
            set;
        }

        /// <summary>
        /// 表格边框类型
        /// </summary>
        public BorderType BorderType
        {
            get;
            set;
        }

        /// <summary>
        /// 创建一个Cell
        /// </summary>
        /// <returns></returns>
        public virtual TableCell NewCell()
        {
            // A virtual factory, so a subclass can hand out its own cell type, as the terminal
            // panel does; the new cell is returned without being added to Cells.
            return new TableCell();
        }
    }

    public class TableRow
    {
        public double Height { get; set; }
    }
}
