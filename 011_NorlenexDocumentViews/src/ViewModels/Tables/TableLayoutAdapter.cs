/*
 * Translates a table view model into layout-engine input. Table width, height and border are
 * multiplied by the document's layout scale, which is 1 when there is no document. Row heights and
 * column widths go in unscaled, as relative weights.
 */
using norlenex.Util.TableLayout;
using System.Linq;

namespace Norlenex.Document.Views.ViewModels.Tables
{
    public static class TableLayoutAdapter
    {
        /// <summary>
        /// Each cell's view model is its key, so callers can match result rectangles back by
        /// reference. Spans below 1 are raised to 1.
        /// </summary>
        public static TableLayoutInput CreateInput(TableViewModel vm)
        {
            double scale = vm.OwnerDocument?.LayoutScale ?? 1.0;
            return new TableLayoutInput
            {
                TableWidth = vm.Width * scale,
                TableHeight = vm.Height * scale,
                BorderThickness = vm.BorderThickness * scale,
                RowWeights = vm.Rows.Select(r => r.Model.Height).ToList(),
                ColumnWeights = vm.Columns.Select(c => c.Model.Width).ToList(),
                Cells = vm.Cells.Select(c => new TableLayoutCell
                {
                    Key = c,
                    Row = c.Row,
                    Column = c.Column,
                    RowSpan = System.Math.Max(1, c.RowSpan),
                    ColumnSpan = System.Math.Max(1, c.ColumnSpan)
                }).ToList()
            };
        }
    }
}
