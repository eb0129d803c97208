using System.Collections.Generic;
using System.Linq;

namespace norlenex.Util.TableLayout
{
    /// <summary>
    /// What a press on a table cell does.
    /// </summary>
    public enum TablePointerAction
    {
        /// <summary>Nothing at cell level: the table element handles the press.</summary>
        None,
        /// <summary>The table itself is selected, no cell.</summary>
        SelectTable,
        /// <summary>Only this cell is selected and it starts editing.</summary>
        SelectAndStartEdit,
        /// <summary>This cell starts editing; the other selected cells stay selected.</summary>
        StartEdit,
        /// <summary>Ctrl-click: this cell's selection toggles.</summary>
        ToggleSelect,
        /// <summary>A drag inside the table draws a selection rectangle over the cells.</summary>
        ResetMarqueeSelection,
        /// <summary>An edit requested on the cell under a point: the same as StartEdit.</summary>
        EditBegin = StartEdit,
    }

    /// <summary>
    /// The rules of pointer presses on a table: a first click selects the table element, clicks
    /// into a table whose cells are in use select and edit cells, and drags either move the table
    /// or select cells.
    /// </summary>
    public static class TablePointerInteraction
    {
        public static TablePointerAction ResolveClick(bool isControlPressed, bool editRequested, int selectedCellsCount)
        {
            if (isControlPressed)
                return selectedCellsCount > 0 ? TablePointerAction.ToggleSelect : TablePointerAction.None;
            if (editRequested)
                return TablePointerAction.StartEdit;
            return selectedCellsCount > 0 ? TablePointerAction.SelectAndStartEdit : TablePointerAction.SelectTable;
        }

        /// <summary>
        /// A single click on a table with no selected cell selects the table element; otherwise
        /// the table handles the click itself.
        /// </summary>
        public static bool ShouldHandleAsElementClick(int selectedCellsCount, bool isDoubleClick)
        {
            return selectedCellsCount == 0 && !isDoubleClick;
        }

        public static TablePointerAction ResolveDrag(int selectedCellsCount)
        {
            return selectedCellsCount > 0 ? TablePointerAction.ResetMarqueeSelection : TablePointerAction.None;
        }

        public static bool ShouldDragMoveTable(int selectedCellsCount)
        {
            return selectedCellsCount == 0;
        }

        /// <summary>
        /// The cells whose rectangle overlaps the marquee.
        /// </summary>
        public static IEnumerable<T> ResolveMarqueeCells<T>(IEnumerable<(T Cell, double X, double Y, double Width, double Height)> cells,
            double x, double y, double width, double height)
        {
            return cells.Where(c => c.X < x + width && x < c.X + c.Width && c.Y < y + height && y < c.Y + c.Height)
                .Select(c => c.Cell);
        }
    }

    /// <summary>
    /// Converts between screen pixels and the table's local layout units for the resize handles.
    /// </summary>
    public static class TableResizeHit
    {
        /// <summary>
        /// Screen pixels per local unit; 1 while either scale is unknown.
        /// </summary>
        public static double ResolveVisualScale(double actualScale, double layoutScale)
        {
            if (actualScale <= 0 || layoutScale <= 0)
                return 1;
            return actualScale / layoutScale;
        }

        public static double ToLocalThickness(double pixels, double visualScale)
        {
            return visualScale > 0 ? pixels / visualScale : pixels;
        }

        public static bool ExceedsDragThreshold(double localDelta, double visualScale, double minimumPixelDelta)
        {
            return System.Math.Abs(localDelta) * (visualScale > 0 ? visualScale : 1) >= minimumPixelDelta;
        }
    }

    /// <summary>
    /// Sizes of a table cell's text box.
    /// </summary>
    public static class TableCellTextLayout
    {
        public static double GetContentLength(double length, double paddingStart, double paddingEnd)
        {
            return System.Math.Max(0, length - paddingStart - paddingEnd);
        }

        public static double GetCenteredOrigin(double areaLength, double contentLength)
        {
            return System.Math.Max(0, (areaLength - contentLength) / 2);
        }

        /// <summary>
        /// A box whose size the parent layout (a table cell) owns is not resized by spacing
        /// changes.
        /// </summary>
        public static bool ShouldResizeContentBoxOnSpacingChange(bool contentBoxOwnedByParentLayout)
        {
            return !contentBoxOwnedByParentLayout;
        }
    }

    /// <summary>
    /// What the property panel edits when a table has selected cells: the one cell, or all the
    /// selected cells together; the table itself when none is selected.
    /// </summary>
    public static class TableSelectionResolver
    {
        public static object Resolve(int selectedCellsCount, object firstCell, object selectedCells, object table)
        {
            if (selectedCellsCount <= 0)
                return table;
            return selectedCellsCount == 1 ? firstCell : selectedCells;
        }
    }

    public static class TableWeightUtil
    {
        /// <summary>
        /// The weight a new row or column takes: the mean of the others, or the default when there
        /// are none.
        /// </summary>
        public static double AverageOrDefault(IList<double> weights, double defaultValue)
        {
            return weights == null || weights.Count == 0 ? defaultValue : weights.Average();
        }
    }
}
