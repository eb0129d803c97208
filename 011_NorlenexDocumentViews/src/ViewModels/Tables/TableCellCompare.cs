/*
 * Sorts table cells row by row, and by column within a row, so a sorted list follows reading
 * order.
 */
using System.Collections.Generic;

namespace Norlenex.Document.Views.ViewModels.Tables
{
    public class TableCellCompare : IComparer<TableCellViewModel>
    {
        public int Compare(TableCellViewModel x, TableCellViewModel y)
        {
            if (x.Row == y.Row)
                return x.Column - y.Column;

            return x.Row - y.Row;
        }
    }
}
