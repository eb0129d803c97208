using System;
using System.Collections.Generic;
using System.Linq;

namespace norlenex.Util.TableLayout
{
    /// <summary>
    /// One cell handed to the layout: Key is the caller's object (the cell view model), returned
    /// unchanged on the cell's rectangle.
    /// </summary>
    public class TableLayoutCell
    {
        public object Key { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int RowSpan { get; set; } = 1;
        public int ColumnSpan { get; set; } = 1;
    }

    /// <summary>
    /// The table in layout units: its size, border thickness, the row and column weights (star
    /// sizes) and the cells.
    /// </summary>
    public class TableLayoutInput
    {
        public double TableWidth { get; set; }
        public double TableHeight { get; set; }
        public double BorderThickness { get; set; }
        public List<double> RowWeights { get; set; } = new List<double>();
        public List<double> ColumnWeights { get; set; } = new List<double>();
        public List<TableLayoutCell> Cells { get; set; } = new List<TableLayoutCell>();
    }

    /// <summary>
    /// A cell's rectangle in layout units.
    /// </summary>
    public class TableLayoutCellRect
    {
        public object Key { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// A border line from (X1, Y1) to (X2, Y2); outer lines lie on the table's edges.
    /// </summary>
    public class TableLayoutLine
    {
        public bool IsVertical { get; set; }
        public bool IsOuter { get; set; }
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }

    public class TableLayoutResult
    {
        public List<TableLayoutCellRect> CellRects { get; } = new List<TableLayoutCellRect>();
        public List<TableLayoutLine> Lines { get; } = new List<TableLayoutLine>();
    }

    /// <summary>
    /// Lays a table out: tracks share the table's length by weight, each cell spans its tracks,
    /// and border lines run along every track boundary except where a merged cell covers it.
    /// </summary>
    public static class TableLayoutEngine
    {
        public static TableLayoutResult Compute(TableLayoutInput input)
        {
            var result = new TableLayoutResult();
            var xs = GetOffsets(input.ColumnWeights, input.TableWidth);
            var ys = GetOffsets(input.RowWeights, input.TableHeight);
            int columns = xs.Length - 1;
            int rows = ys.Length - 1;

            // owner[row, column]: the cell covering that grid position, or -1.
            var owner = new int[Math.Max(0, rows), Math.Max(0, columns)];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    owner[r, c] = -1;

            for (int i = 0; i < input.Cells.Count; i++)
            {
                var cell = input.Cells[i];
                int row = Math.Clamp(cell.Row, 0, rows);
                int column = Math.Clamp(cell.Column, 0, columns);
                int rowEnd = Math.Clamp(cell.Row + Math.Max(1, cell.RowSpan), row, rows);
                int columnEnd = Math.Clamp(cell.Column + Math.Max(1, cell.ColumnSpan), column, columns);
                result.CellRects.Add(new TableLayoutCellRect
                {
                    Key = cell.Key,
                    X = xs[column],
                    Y = ys[row],
                    Width = xs[columnEnd] - xs[column],
                    Height = ys[rowEnd] - ys[row]
                });
                for (int r = row; r < rowEnd; r++)
                    for (int c = column; c < columnEnd; c++)
                        owner[r, c] = i;
            }

            if (rows <= 0 || columns <= 0)
                return result;

            // Outer frame: left, top, right, bottom.
            result.Lines.Add(new TableLayoutLine { IsVertical = true, IsOuter = true, X1 = 0, Y1 = 0, X2 = 0, Y2 = ys[rows] });
            result.Lines.Add(new TableLayoutLine { IsVertical = false, IsOuter = true, X1 = 0, Y1 = 0, X2 = xs[columns], Y2 = 0 });
            result.Lines.Add(new TableLayoutLine { IsVertical = true, IsOuter = true, X1 = xs[columns], Y1 = 0, X2 = xs[columns], Y2 = ys[rows] });
            result.Lines.Add(new TableLayoutLine { IsVertical = false, IsOuter = true, X1 = 0, Y1 = ys[rows], X2 = xs[columns], Y2 = ys[rows] });

            // Inner vertical boundaries, split where one cell spans both sides.
            for (int c = 1; c < columns; c++)
            {
                int start = -1;
                for (int r = 0; r <= rows; r++)
                {
                    bool drawn = r < rows && (owner[r, c - 1] < 0 || owner[r, c - 1] != owner[r, c]);
                    if (drawn && start < 0)
                        start = r;
                    else if (!drawn && start >= 0)
                    {
                        result.Lines.Add(new TableLayoutLine { IsVertical = true, X1 = xs[c], Y1 = ys[start], X2 = xs[c], Y2 = ys[r] });
                        start = -1;
                    }
                }
            }

            // Inner horizontal boundaries.
            for (int r = 1; r < rows; r++)
            {
                int start = -1;
                for (int c = 0; c <= columns; c++)
                {
                    bool drawn = c < columns && (owner[r - 1, c] < 0 || owner[r - 1, c] != owner[r, c]);
                    if (drawn && start < 0)
                        start = c;
                    else if (!drawn && start >= 0)
                    {
                        result.Lines.Add(new TableLayoutLine { IsVertical = false, X1 = xs[start], Y1 = ys[r], X2 = xs[c], Y2 = ys[r] });
                        start = -1;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Track start offsets plus the end: weights 1 and 3 over 400 give 0, 100, 400. Negative
        /// weights count as 0; if every weight is 0 the tracks share the length equally.
        /// </summary>
        private static double[] GetOffsets(IList<double> weights, double length)
        {
            var w = (weights ?? new List<double>()).Select(x => Math.Max(0, x)).ToArray();
            if (w.Length > 0 && w.All(x => x <= 0))
                w = w.Select(_ => 1.0).ToArray();
            double total = w.Sum();
            var offsets = new double[w.Length + 1];
            double cumulative = 0;
            for (int i = 0; i < w.Length; i++)
            {
                offsets[i] = cumulative / total * length;
                cumulative += w[i];
            }
            offsets[w.Length] = length;
            return offsets;
        }
    }
}
