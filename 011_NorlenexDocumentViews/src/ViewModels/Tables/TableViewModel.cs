/*
 * Builds an editable table over a TableElement, with one child view model per model cell, row and
 * column, held in three observable collections. After the initial load, collection-change handlers
 * copy each add and remove back into the element's lists, so the structure is edited through these
 * collections. Row and column counts grow by appending a row or column plus a new cell at each new
 * position, and shrink by dropping the last one along with every cell whose start falls outside.
 * Each cell's PropertyChanged keeps SelectedCells up to date, Merge and Split act on that set, and
 * text formatting is read and written across all cells through TextElementViewModelCollectionUtil.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using norlenex.Util;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Tables;
using norlenex.Util.TableLayout;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Norlenex.Documents.Elements.Tables;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Document.Views.ViewModels.Tables
{
    public class TableViewModel : DocumentElementViewModel, ITextElementViewModelCollection
    {
        private static List<BorderType>? _borderTypes;

        public TableViewModel(TableElement element, DocumentViewModel parent) : base(element, parent)
        {
            // The collections are filled before their CollectionChanged handlers are attached, so
            // loading the existing cells, rows and columns does not add them to the model a second
            // time. SaveCurrentValues and UpdateCellsSize run last, once every child exists.
            Cells = new();
            Rows = new();
            Columns = new();
            this.Model = element;
            foreach (var cell in element.Cells)
            {
                AddCell(cell);
            }
            foreach (var row in element.Rows)
            {
                AddRow(row);
            }
            foreach (var column in element.Columns)
            {
                AddColumn(column);
            }
            SelectedCells = new(this);
            Cells.CollectionChanged += Cells_CollectionChanged;
            Rows.CollectionChanged += Rows_CollectionChanged;
            Columns.CollectionChanged += Columns_CollectionChanged;
            SaveCurrentValues();
            UpdateCellsSize();
        }

        /// <summary>
        /// Keeps Model.Columns in step with Columns: the models of new items are appended and the
        /// models of old items removed. The row and cell handlers below follow the same pattern.
        /// </summary>
        private void Columns_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null)
            {
                foreach (TableColumnViewModel column in e.NewItems)
                    Model.Columns.Add(column.Model);
            }
            if (e.OldItems is not null)
            {
                foreach (TableColumnViewModel column in e.OldItems)
                    Model.Columns.Remove(column.Model);
            }
        }

        private void Rows_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null)
            {
                foreach (TableRowViewModel row in e.NewItems)
                    Model.Rows.Add(row.Model);
            }
            if (e.OldItems is not null)
            {
                foreach (TableRowViewModel row in e.OldItems)
                    Model.Rows.Remove(row.Model);
            }
        }

        private void Cells_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null)
            {
                foreach (TableCellViewModel cell in e.NewItems)
                    Model.Cells.Add(cell.Model);
            }
            if (e.OldItems is not null)
            {
                foreach (TableCellViewModel cell in e.OldItems)
                    Model.Cells.Remove(cell.Model);
            }
        }

        /// <summary>
        /// Reads the base model as a TableElement, so it is null when the base model is of another
        /// type; GetCurrentValues checks for that.
        /// </summary>
        public new TableElement? Model
        {
            get => base.Model as TableElement;
            protected set => base.Model = value;
        }

        public ObservableCollection<TableCellViewModel> Cells { get; private set; }
        public ObservableCollection<TableRowViewModel> Rows { get; private set; }
        public ObservableCollection<TableColumnViewModel> Columns { get; private set; }

        public SelectedCellsViewModel SelectedCells { get; private set; }

        private void AddRow(TableRow tableRow)
        {
            TableRowViewModel viewModel = new(tableRow,this);
            Rows.Add(viewModel);
        }

        private void AddColumn(TableColumn tableColumn)
        {
            TableColumnViewModel viewModel = new(tableColumn,this);
            Columns.Add(viewModel);
        }



        protected virtual TableCellViewModel GetCellViewModel(TableCell cell)
        {
            return new TableCellViewModel(cell, this);
        }
        /// <summary>
        /// The handler is removed before it is added, so a cell view model passed in twice is not
        /// subscribed twice. A derived table can override GetCellViewModel to supply a different
        /// cell view model type.
        /// </summary>
        protected virtual void AddCell(TableCell cell)
        {
            TableCellViewModel viewModel = GetCellViewModel(cell);
            viewModel.PropertyChanged -= CellViewModel_PropertyChanged;
            viewModel.PropertyChanged += CellViewModel_PropertyChanged;
            Cells.Add(viewModel);
        }

        /// <summary>
        /// Order matters here. The cell is deselected while the handler is still attached, so its
        /// IsSelected change can still reach CellViewModel_PropertyChanged and drop it from
        /// SelectedCells. Only then is the handler detached.
        /// </summary>
        protected void RemoveCell(TableCellViewModel cell)
        {
            Cells.Remove(cell);
            cell.IsSelected = false;
            cell.PropertyChanged -= CellViewModel_PropertyChanged;
        }

        protected override void OnIsSelectedChanged(bool isSelected)
        {
            base.OnIsSelectedChanged(isSelected);
            if (!isSelected)
            {
                // ToList takes a snapshot, because deselecting a cell removes it from
                // SelectedCells through CellViewModel_PropertyChanged.
                SelectedCells.ToList().ForEach(c => c.IsSelected = false);
                return;
            }
            RaiseTablePanelPropertyChanged();
        }

        /// <summary>
        /// IsSelected changes are handled here and not forwarded. A newly selected cell first
        /// clears the others when CanMultiplySelect is false, then joins SelectedCells and selects
        /// the table. Any other cell property is raised again on the table as "Cell." plus its
        /// name.
        /// </summary>
        protected void CellViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                TableCellViewModel? cell = sender as TableCellViewModel;
                if (cell!.IsSelected)
                {
                    if (!CanMultiplySelect)
                    {
                        foreach (var c in SelectedCells.ToList())
                        {
                            c.IsSelected = false;
                        }
                    }
                    SelectedCells.Add(cell);
                    IsSelected = true;
                }
                else
                {
                    SelectedCells.Remove(cell);
                }
                return;
            }
            OnPropertyChanged("Cell." + e.PropertyName);
        }

        /// <summary>
        /// Selects the table as a whole: every cell is deselected first, on a snapshot, so
        /// SelectedCells ends up empty.
        /// </summary>
        public override void SelectSelf()
        {
            SelectedCells.ToList().ForEach(c => c.IsSelected = false);
            IsSelected = true;
        }

        /// <summary>
        /// Raises again the properties a table panel shows, so they refresh when the table becomes
        /// selected.
        /// </summary>
        private void RaiseTablePanelPropertyChanged()
        {
            OnPropertyChanged("RowCount");
            OnPropertyChanged("RowCountValue");
            OnPropertyChanged("ColumnCount");
            OnPropertyChanged("ColumnCountValue");
            OnPropertyChanged("BorderThickness");
            OnPropertyChanged("Left");
            OnPropertyChanged("Top");
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");
        }

        private void Remove(TableCellViewModel cell)
        {
            Cells.Remove(cell);
        }

        public double BorderThickness
        {
            get => Model!.BorderThickness;
            set
            {
                if (BorderThickness != value)
                {
                    Model!.BorderThickness = value;
                    OnPropertyChanged("BorderThickness");
                    OnPropertyChanged("OurterBorderThickness");
                    UpdateCellsSize();
                }
            }
        }

        public Avalonia.Thickness OurterBorderThickness => new(0);

        public virtual AvaloniaList<double>? StrokeDashArray => null;

        /// <summary>
        /// Margin and Padding are equal and opposite: half the border thickness, multiplied by the
        /// document's LayoutScale in normal view and divided by it in preview. With thickness 2 and
        /// scale 4, the margin is −4 normally and −0.25 in preview.
        /// </summary>
        public virtual new Avalonia.Thickness Margin
        {
            get
            {
                if (IsPreview)
                {
                    return new Avalonia.Thickness(-Model!.BorderThickness / (OwnerDocument!.LayoutScale * 2));
                }
                return new Avalonia.Thickness(-Model!.BorderThickness * OwnerDocument!.LayoutScale / 2);

            }
        }

        public virtual new Avalonia.Thickness Padding
        {
            get
            {
                if (IsPreview)
                {
                    return new Avalonia.Thickness(Model!.BorderThickness / (OwnerDocument!.LayoutScale * 2));
                }
                return new Avalonia.Thickness(Model!.BorderThickness * OwnerDocument!.LayoutScale / 2);
            }
        }

        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            UpdateCellsSize();
        }

        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            UpdateCellsSize();
        }

        public int RowCount
        {
            get => Rows.Count;
            set
            {
                // Nothing happens when the count is unchanged. Otherwise rows are added or
                // removed, cells are resized, and both count properties are raised.
                if (Rows.Count != value)
                {
                    UpdateRows(value);
                    UpdateCellsSize();
                    OnPropertyChanged("RowCount");
                    OnPropertyChanged("RowCountValue");
                }
            }
        }

        /// <summary>
        /// Numeric-input form of RowCount, and ColumnCountValue works the same way: null is ignored
        /// and the value is rounded half away from zero, so 2.5 sets 3 rows and 2.4 sets 2.
        /// </summary>
        public double? RowCountValue
        {
            get => RowCount;
            set
            {
                if (value != null)
                {
                    RowCount = (int)Math.Round(value.Value, MidpointRounding.AwayFromZero);
                }
            }
        }
        /// <summary>
        /// Growing appends rows at indexes RowCount through newRowCount − 1. Shrinking copies the
        /// count first, because each RemoveRow lowers RowCount: going from 5 to 3 runs the loop for
        /// 3 and 4, which removes two rows.
        /// </summary>
        private void UpdateRows(int newRowCount)
        {
            if (newRowCount > RowCount)
            {
                for (int row = RowCount; row < newRowCount; row++)
                {
                    AddRow(row);
                }
            }
            else
            {
                int count = RowCount;
                for (int row = newRowCount; row < count; row++)
                {
                    RemoveRow();
                }
            }
        }

        /// <summary>
        /// Removes the last row, then each cell whose starting row or column is now out of range.
        /// Cells is copied first because RemoveCell changes it inside the loop. Only a cell's start
        /// is tested, so a cell that starts above the removed row keeps its RowSpan.
        /// </summary>
        private void RemoveRow()
        {
            TableRowViewModel rowViewModel = Rows.Last();
            Rows.Remove(rowViewModel);
            var cells = new List<TableCellViewModel>(Cells);
            foreach (var cell in cells)
            {
                if (IsOutOfTable(cell))
                {
                    RemoveCell(cell);
                }
            }
        }

        /// <summary>
        /// The new row's height comes from TableWeightUtil.AverageOrDefault over the existing row
        /// heights, with 10 as the default. One cell is created at rowIndex for each existing
        /// column, using the document's table cell font size. Each cell goes through AddCell, so it
        /// is hooked for selection and copied into the model.
        /// </summary>
        private void AddRow(int rowIndex)
        {
            TableRowViewModel rowViewModel = new(new TableRow()
            {
                Height = TableWeightUtil.AverageOrDefault(
                    Rows.Select(r => r.Model.Height).ToList(), 10
                )
            }, this);
            Rows.Add(rowViewModel);
            for (int c = 0; c < Columns.Count; c++)
            {
                TableCell tableCell = Model!.NewCell();
                tableCell.Row = rowIndex;
                tableCell.Column = c;
                tableCell.FontSize = OwnerDocument!.GetTableCellFontSize();
                AddCell(tableCell);
            }
        }

        public virtual int ColumnCount
        {
            get => Columns.Count;
            set
            {
                if (Columns.Count != value)
                {
                    UpdateColumns(value);
                    UpdateCellsSize();
                    OnPropertyChanged("ColumnCount");
                    OnPropertyChanged("ColumnCountValue");
                }
            }
        }
        public double? ColumnCountValue
        {
            get => ColumnCount;
            set
            {
                if (value != null)
                {
                    ColumnCount = (int)Math.Round(value.Value, MidpointRounding.AwayFromZero);
                }
            }
        }

        /// <summary>
        /// Column counterpart of UpdateRows; the count is captured before shrinking for the same
        /// reason.
        /// </summary>
        protected void UpdateColumns(int newColumnCount)
        {
            if (newColumnCount > ColumnCount)
            {
                for (int c = ColumnCount; c < newColumnCount; c++)
                {
                    AddColumn(c);
                }
            }
            else
            {
                int count = ColumnCount;
                for (int c = newColumnCount; c < count; c++)
                {
                    RemoveColumn();
                }
            }
        }

        /// <summary>
        /// Column counterpart of RemoveRow, with the same snapshot of Cells and the same
        /// out-of-range test.
        /// </summary>
        protected virtual void RemoveColumn()
        {
            TableColumnViewModel columnViewModel = Columns.Last();
            Columns.Remove(columnViewModel);
            List<TableCellViewModel> cells = new(Cells);
            foreach (var cell in cells)
            {
                if (IsOutOfTable(cell))
                {
                    RemoveCell(cell);
                }
            }
        }

        /// <summary>
        /// Column counterpart of AddRow: the width comes from the existing column widths with 10 as
        /// the default, and one new cell is added for each existing row.
        /// </summary>
        protected virtual void AddColumn(int columnIndex)
        {
            TableColumnViewModel columnViewModel = new(new TableColumn()
            {
                Width = TableWeightUtil.AverageOrDefault(
                    Columns.Select(c => c.Model.Width).ToList(), 10
                )
            }, this);
            Columns.Add(columnViewModel);
            for (int r = 0; r < Rows.Count; r++)
            {
                TableCell tableCell = Model!.NewCell();
                tableCell.Column = columnIndex;
                tableCell.FontSize = OwnerDocument!.GetTableCellFontSize();
                tableCell.Row = r;
                AddCell(tableCell);
            }
        }

        protected virtual void UpdateCellsSize()
        {
            foreach (var cellViewModel in Cells)
            {
                cellViewModel.UpdateSize();
            }
        }

        /// <summary>
        /// A cell is outside when its starting Row or Column is at or past the count; with 3 rows,
        /// a cell at Row 3 is outside.
        /// </summary>
        protected bool IsOutOfTable(TableCellViewModel cell)
        {
            return cell.Row >= Rows.Count || cell.Column >= Columns.Count;
        }


        /// <summary>
        /// A new RelayCommand is created on every read of the property.
        /// </summary>
        public ICommand MergeCommand => new RelayCommand(Merge);

        public void Merge()
        {
            MergeAll(SelectedCells.ToList());
        }

        public ICommand SplitCommand => new RelayCommand(Split);

        /// <summary>
        /// Undoes spans. Each selected cell shrinks to 1×1 at its position, and a new cell is added
        /// at every other position it covered, skipping offset (0,0), which is the cell itself. A
        /// cell at row 1, column 1 spanning 2×3 gets five new cells, at (1,2), (1,3), (2,1), (2,2)
        /// and (2,3).
        /// </summary>
        public void Split()
        {
            var cells = SelectedCells.ToList();
            foreach (var cell in cells)
            {
                int rowSpan = cell.RowSpan;
                int columnSpan = cell.ColumnSpan;
                cell.RowSpan = 1;
                cell.ColumnSpan = 1;
                for (int r = 0; r < rowSpan; r++)
                {
                    for (int c = 0; c < columnSpan; c++)
                    {
                        if (r != 0 || c != 0)
                        {
                            TableCell newTableCell = Model!.NewCell();
                            newTableCell.Row = cell.Row + r;
                            newTableCell.FontSize = OwnerDocument!.GetTableCellFontSize();
                            newTableCell.Column = cell.Column + c;
                            AddCell(newTableCell);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs merge passes for as long as a pass lowers the cell count, because one pass can
        /// create cells that only become mergeable with each other later, such as two 1×2 cells
        /// stacked in a 2×2 selection. A list with fewer than two cells comes back from MergeCells
        /// unchanged, which ends the loop.
        /// </summary>
        private void MergeAll(List<TableCellViewModel> cells)
        {
            var _t = MergeCells(cells);
            while (_t.Count<cells.Count)
            {
                cells = _t;
                _t = MergeCells(_t);
            }
        }

        /// <summary>
        /// One merge pass. The list is sorted in place with TableCellCompare; c1 is the work list
        /// and c2 collects the survivors. Each step takes the first cell of c1 and tries it against
        /// every remaining cell. A successful Merge enlarges cell1, so later comparisons in the
        /// same step use its new position and spans. Merged-away cells are removed from c1, c2 and
        /// Cells, and c2 is returned.
        /// </summary>
        private List<TableCellViewModel> MergeCells(List<TableCellViewModel> cells)
        {
            if (cells == null || cells.Count < 2)
            {
                return cells!;
            }
            cells.Sort(new TableCellCompare());
            List<TableCellViewModel> c1 = new(cells);
            List<TableCellViewModel> c2 = [];
            while (c1.Count() > 1)
            {
                TableCellViewModel cell1 = c1.First();
                c1.Remove(cell1);
                if (!c2.Contains(cell1))
                {
                    c2.Add(cell1);
                }
                List<TableCellViewModel> removeCells = [];
                foreach (var cell2 in c1)
                {
                    if (CanMerge(cell1, cell2))
                    {
                        Merge(cell1, cell2);
                        removeCells.Add(cell2);
                        c2.Remove(cell1);
                        c2.Add(cell1);
                    }
                    else
                    {
                        c2.Remove(cell2);
                        c2.Add(cell2);
                    }
                }
                foreach (TableCellViewModel cell in removeCells)
                {
                    c1.Remove(cell);
                    c2.Remove(cell);
                    Cells.Remove(cell);
                }
            }
            return c2;
        }

        /// <summary>
        /// Joins cell2 into cell1. If they share a row, the column spans are added; otherwise the
        /// row spans are added. cell1 then takes the smaller Row and Column: cell1 at column 1 and
        /// cell2 at column 0, each spanning 1, give cell1 a ColumnSpan of 2 at column 0.
        /// </summary>
        private void Merge(TableCellViewModel cell1, TableCellViewModel cell2)
        {
            if (cell1.Row == cell2.Row)
            {
                cell1.ColumnSpan = cell1.ColumnSpan + cell2.ColumnSpan;
            }
            else
            {
                cell1.RowSpan = cell1.RowSpan + cell2.RowSpan;
            }
            if (cell1.Row > cell2.Row)
            {
                cell1.Row = cell2.Row;
            }
            if (cell1.Column > cell2.Column)
            {
                cell1.Column = cell2.Column;
            }
            RemoveCell(cell2);
        }

        /// <summary>
        /// Two cells merge only into a rectangle. Either they sit side by side with the same Row
        /// and RowSpan, and the left one ends exactly at the right one's Column, or they are
        /// stacked with the same Column and ColumnSpan, and one ends exactly at the other's Row. A
        /// cell at column 0 spanning 2 and one at column 2 give 0 + 2 = 2, so true.
        /// </summary>
        private bool CanMerge(TableCellViewModel cell1, TableCellViewModel cell2)
        {
            if (cell1.Row == cell2.Row && cell1.RowSpan == cell2.RowSpan)
            {
                var cellLeft = cell1;
                var cellRight = cell2;
                if (cell1.Column > cell2.Column)
                {
                    cellLeft = cell2;
                    cellRight = cell1;
                }
                if (cellLeft.Column + cellLeft.ColumnSpan == cellRight.Column)
                {
                    return true;
                }

            }
            if (cell1.Column == cell2.Column && cell1.ColumnSpan == cell2.ColumnSpan)
            {
                // In this branch cellRight holds the cell with the smaller Row and cellLeft the
                // one with the larger Row.
                var cellRight = cell1;
                var cellLeft = cell2;
                if (cell1.Row > cell2.Row)
                {
                    cellRight = cell2;
                    cellLeft = cell1;
                }
                if (cellRight.Row + cellRight.RowSpan == cellLeft.Row)
                {
                    return true;
                }

            }
            return false;
        }

        public override bool IsAntiWhite
        {
            get
            {
                return base.IsAntiWhite;

            }
            // Setting the flag on the table also sets it on every cell.
            set
            {
                base.IsAntiWhite = value;
                foreach (var cell in Cells.ToList())
                {
                    cell.IsAntiWhite = value;
                }
            }
        }

        /// <summary>
        /// True when at least one cell has an external data binding; a table with no cells gives
        /// false. HasAutoInscreseDataBinding below follows the same rule.
        /// </summary>
        public override bool HasExternalDataBinding
        {
            get
            {
                foreach (var cell in Cells)
                {
                    if (cell.HasExternalDataBinding)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasAutoInscreseDataBinding
        {
            get
            {
                foreach (var cell in Cells)
                {
                    if (cell.HasAutoInscreseDataBinding)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasEditMode => true;

        public override bool IsDrawEnabled => false;

        /// <summary>
        /// Returns null when Model is not a TableElement; otherwise the base values are returned
        /// unchanged.
        /// </summary>
        public override Dictionary<string, object?>? GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }
            return base.GetCurrentValues();
        }

        /// <summary>
        /// The cells are the text elements that TextElementViewModelCollectionUtil reads and writes
        /// for the formatting properties below.
        /// </summary>
        public IEnumerable<TextElementViewModel> GetTextElementViewModels() => Cells;

        public override SolidColorBrush? Background
        {
            // The model keeps the colour as hex without '#', or as a colour name. The getter adds
            // the '#' back to hex and falls back to transparent when the text is empty or fails to
            // parse.
            get
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(Model!.Background))
                    {
                        if (Avalonia.Media.Color.TryParse(Model.Background, out var parsedColor))
                        {
                            return new SolidColorBrush(parsedColor, 1);
                        }
                        return new SolidColorBrush(Avalonia.Media.Color.Parse("#" + Model.Background), 1);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error {ex}");
                }
                return new SolidColorBrush(Avalonia.Media.Color.FromArgb(0, 0, 0, 0), 1);
            }
            set
            {
                // Compares with the colour the getter currently resolves, and stores the new
                // colour's text with the '#' removed. DisplayBackground and DisplayForeground are
                // raised as well.
                if (Background!.Color != value!.Color)
                {
                    Model!.Background = $"{value.Color}".Replace("#", "");
                    OnPropertyChanged("Background");
                    OnPropertyChanged("DisplayBackground");
                    OnPropertyChanged("DisplayForeground");
                }
            }
        }

        /// <summary>
        /// The getter always returns true, and the setter discards the value.
        /// </summary>
        public virtual bool ShowOuterFrame
        {
            get => true;
            set
            { }
        }

        public virtual bool ShowInnerFrame => true;

        /// <summary>
        /// Has no setter and no override here, so it reads 0.
        /// </summary>
        public virtual double CellAngle { get; }

        public virtual bool CanMultiplySelect => true;

        /// <summary>
        /// The list is built once and kept in a static field shared by every table.
        /// </summary>
        public List<BorderType> BorderTypes
        {
            get
            {
                _borderTypes ??= EnumHelper.GetValueList<BorderType>();
                return _borderTypes;
            }
        }

        /// <summary>
        /// ShowInnerFrame is raised together with BorderType so that bindings read it again.
        /// </summary>
        public BorderType BorderType
        {
            get => Model!.BorderType;
            set
            {
                if (Model!.BorderType != value)
                {
                    Model.BorderType = value;
                    OnPropertyChanged("BorderType");
                    OnPropertyChanged("ShowInnerFrame");
                }
            }
        }

        /// <summary>
        /// Each formatting property from here down works the same way. The getter asks
        /// TextElementViewModelCollectionUtil for the value across the cells, and the setter passes
        /// the value to it for all cells. A null from a binding is ignored, so nothing is written.
        /// </summary>
        public double? FontSize
        {
            get => TextElementViewModelCollectionUtil.GetFontSize(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetFontSize(this, value.Value);
                }
            }
        }

        public double? LineSpacing
        {
            get => TextElementViewModelCollectionUtil.GetLineSpacing(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetLineSpacing(this, value.Value);
                }
            }
        }

        public double ? CharacterSpacing
        {
            get => TextElementViewModelCollectionUtil.GetCharacterSpacing(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetCharacterSpacing(this, value.Value);
                }
            }
        }

        public bool? IsBold
        {
            get => TextElementViewModelCollectionUtil.GetIsBold(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetIsBold(this, value.Value);
                }
            }
        }

        public bool? IsItalics
        {
            get => TextElementViewModelCollectionUtil.GetIsItalics(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetIsItalics(this, value.Value);
                }
            }
        }

        public bool? IsUnderLine
        {
            get => TextElementViewModelCollectionUtil.GetIsUnderLine(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetIsUnderLine(this, value.Value);
                }
            }
        }

        public bool? IsStrikethrough
        {
            get => TextElementViewModelCollectionUtil.GetIsStrikethrough(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetIsStrikethrough(this, value.Value);
                }
            }
        }

        public TextAlignment? TextAlignment
        {
            get => TextElementViewModelCollectionUtil.GetTextAlignment(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetTextAlignment(this, value.Value);
                }
            }
        }

        public TextDirection? TextDirection
        {
            get => TextElementViewModelCollectionUtil.GetTextDirection(this);
            set
            {
                if (value != null)
                {
                    TextElementViewModelCollectionUtil.SetTextDirection(this, value.Value);
                }
            }
        }
    }




}
