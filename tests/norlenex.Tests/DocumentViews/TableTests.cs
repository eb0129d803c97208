using System.Linq;
using Avalonia.Headless.XUnit;
using norlenex.Util.TableLayout;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.ViewModels.Tables;
using Xunit;

namespace norlenex.Tests.DocumentViews
{
    public class TableTests
    {
        /// <summary>
        /// A 2 x 3 table, 40 x 20, whose last column is twice as wide as the others.
        /// </summary>
        private static TableViewModel NewTable()
        {
            var model = new TableElement { Width = 40, Height = 20 };
            model.Rows.AddRange(new[] { new TableRow { Height = 1 }, new TableRow { Height = 1 } });
            model.Columns.AddRange(new[] { new TableColumn { Width = 1 }, new TableColumn { Width = 1 }, new TableColumn { Width = 2 } });
            for (int row = 0; row < 2; row++)
                for (int column = 0; column < 3; column++)
                    model.Cells.Add(new TableCell { Row = row, Column = column, Text = $"{row}{column}" });
            var document = DocumentViewModelTests.NewLabel();
            document.Add(model);
            return Assert.IsType<TableViewModel>(document.Elements.Single());
        }

        [AvaloniaFact]
        public void MergedCells_SpanTheirTracks_AndInnerLinesStopAtThem()
        {
            var table = NewTable();
            foreach (var cell in table.Cells.Where(c => c.Row == 0 && c.Column < 2))
                cell.MutilSelect();
            table.Merge();

            Assert.Equal(5, table.Cells.Count);
            var merged = table.Cells.Single(c => c.Row == 0 && c.Column == 0);
            Assert.Equal(2, merged.ColumnSpan);

            var layout = TableLayoutEngine.Compute(TableLayoutAdapter.CreateInput(table));
            var rect = layout.CellRects.Single(r => r.Key == merged);
            Assert.Equal((0.0, 0.0, 20.0, 10.0), (rect.X, rect.Y, rect.Width, rect.Height));
            var wide = layout.CellRects.Single(r => ((TableCellViewModel)r.Key).Column == 2 && ((TableCellViewModel)r.Key).Row == 1);
            Assert.Equal((20.0, 10.0, 20.0, 10.0), (wide.X, wide.Y, wide.Width, wide.Height));

            // Four outer lines; the boundary between columns 0 and 1 runs only along row 1.
            Assert.Equal(4, layout.Lines.Count(l => l.IsOuter));
            var inner = layout.Lines.Where(l => !l.IsOuter).Select(l => (l.IsVertical, l.X1, l.Y1, l.X2, l.Y2)).ToList();
            Assert.Equal(new[] { (true, 10.0, 10.0, 10.0, 20.0), (true, 20.0, 0.0, 20.0, 20.0), (false, 0.0, 10.0, 40.0, 10.0) }, inner);

            // The wide cell and the two cells below it merge into one.
            foreach (var cell in table.Cells.Where(c => c.Column < 2))
                cell.MutilSelect();
            table.Merge();
            Assert.Equal(3, table.Cells.Count);
            merged = table.Cells.Single(c => c.Row == 0 && c.Column == 0);
            Assert.Equal((2, 2), (merged.RowSpan, merged.ColumnSpan));
        }

        [AvaloniaFact]
        public void NamedBackgroundColour_IsShown()
        {
            var table = NewTable();
            // Red's string form is its name ("Red"), not hex.
            table.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Red);
            Assert.Equal(Avalonia.Media.Colors.Red, table.Background!.Color);
        }

        [AvaloniaFact]
        public void Clicks_SelectTheTableFirst_ThenCells()
        {
            var table = NewTable();
            var cell = table.Cells.First();

            // A single click on a table without selected cells selects the table element.
            Assert.True(TablePointerInteraction.ShouldHandleAsElementClick(table.SelectedCells.Count, isDoubleClick: false));
            Assert.False(TablePointerInteraction.ShouldDragMoveTable(1));

            // A double click edits the cell under the pointer.
            cell.ApplyPointerAction(TablePointerInteraction.ResolveClick(false, editRequested: true, table.SelectedCells.Count));
            Assert.True(cell.IsSelected && cell.IsEditing);
            Assert.Equal(new[] { cell }, table.SelectedCells);

            // Ctrl-click adds a cell; a plain click then keeps only the clicked one.
            var other = table.Cells.Last();
            other.ApplyPointerAction(TablePointerInteraction.ResolveClick(true, false, table.SelectedCells.Count));
            Assert.Equal(2, table.SelectedCells.Count);
            other.ApplyPointerAction(TablePointerInteraction.ResolveClick(false, false, table.SelectedCells.Count));
            Assert.Equal(new[] { other }, table.SelectedCells);
        }

        [AvaloniaFact]
        public void EditableCell_ShowsItsEditBox_WhileEditing()
        {
            var cell = new Norlenex.Document.Views.Views.Controls.EditableTableCell { Text = "A1" };
            var container = Assert.IsType<Avalonia.Controls.Border>(cell.Content);
            cell.IsEditing = true;
            var box = Assert.IsType<Avalonia.Controls.TextBox>(container.Child);
            Assert.Equal("A1", box.Text);
            box.Text = "B2";
            cell.IsEditing = false;
            Assert.IsType<Avalonia.Controls.TextBlock>(container.Child);
            // What was typed is the cell's text.
            Assert.Equal("B2", cell.Text);

            // Enter still ends editing once the cell has left its window and come back.
            var window = new Avalonia.Controls.Window { Content = cell };
            window.Show();
            window.Content = null;
            window.Content = cell;
            cell.IsEditing = true;
            box.RaiseEvent(new Avalonia.Input.KeyEventArgs { RoutedEvent = Avalonia.Input.InputElement.KeyDownEvent, Key = Avalonia.Input.Key.Enter });
            Assert.False(cell.IsEditing);
        }
    }
}
