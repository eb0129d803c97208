/*
 * Wraps a TableElement and mirrors its cells, rows and columns as observable view-model
 * collections, pushing every later add or remove in those collections back into the model's own
 * lists. Row and column counts are changed by appending or trimming at the end, with cells created
 * or dropped to match. Merge joins adjacent selected cells by growing spans, and Split breaks
 * spans back into single cells. Cell selection is tracked through each cell's PropertyChanged, and
 * text formatting properties are read and written across all cells via
 * TextElementViewModelCollectionUtil.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

using Utils.MVVM;
using System.Windows.Media;
using System.Windows.Input;
using Norlenex.Documents.Elements.Tables;
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels.Tables;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Documents.ViewModels.Tables
{
    public class TableViewModel : DocumentElementViewModel, ITextElementViewModelCollection
    {
        public TableViewModel(TableElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            Cells = new ObservableCollection<TableCellViewModel>();
            Rows = new ObservableCollection<TableRowViewModel>();
            Columns = new ObservableCollection<TableColumnViewModel>();

            // The collections are filled from the model before the CollectionChanged handlers are
            // attached. Attaching them first would make the initial load add every model cell, row
            // and column to the model a second time.
            this.Model = element;
            foreach (var item in element.Cells)
                AddCell(item);
            foreach (var item in element.Rows)
                AddRow(item);
            foreach (var item in element.Columns)
                AddColumn(item);
            // Built only after the cells exist; SelectedCells receives this table so it can work
            // with its cells.
            this.SelectedCells = new SelectedCellsViewModel(this);

            Cells.CollectionChanged += Cells_CollectionChanged;
            Rows.CollectionChanged += Rows_CollectionChanged;
            Columns.CollectionChanged += Columns_CollectionChanged;

            SaveCurrentValues();
            UpdateCellsSize();
        }


        /// <summary>
        /// Keeps Model.Columns in step with Columns: added view models add their model, removed
        /// ones remove it. A Clear raises Reset with no OldItems, so it is not mirrored here.
        /// </summary>
        void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (TableColumnViewModel item in e.NewItems)
                {
                    Model.Columns.Add(item.Model);
                }
            }
            if (e.OldItems != null)
            {
                foreach (TableColumnViewModel item in e.OldItems)
                {
                    Model.Columns.Remove(item.Model);
                }
            }
        }

        /// <summary>
        /// Same mirroring as for columns, applied to Model.Rows.
        /// </summary>
        void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (TableRowViewModel item in e.NewItems)
                {
                    Model.Rows.Add(item.Model);
                }
            }
            if (e.OldItems != null)
            {
                foreach (TableRowViewModel item in e.OldItems)
                {
                    Model.Rows.Remove(item.Model);
                }
            }
        }

        /// <summary>
        /// Same mirroring for Model.Cells, so AddCell and RemoveCell only need to touch Cells for
        /// the model to follow.
        /// </summary>
        void Cells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (TableCellViewModel item in e.NewItems)
                {
                    Model.Cells.Add(item.Model);
                }
            }
            if (e.OldItems != null)
            {
                foreach (TableCellViewModel item in e.OldItems)
                {
                    Model.Cells.Remove(item.Model);
                }
            }
        }
        #region 属性
        /// <summary>
        /// Hides the base Model with a typed view of it. Setting it raises the properties computed
        /// from the model so bindings reread them.
        /// </summary>
        public new TableElement Model
        {
            get { return base.Model as TableElement; }
            protected set
            {
                if (object.Equals(Model, value))
                    return;
                base.Model = value;
                this.OnPropertyChanged("BorderThickness");
                this.OnPropertyChanged("OurterBorderThickness");
                this.OnPropertyChanged("Margin");
                this.OnPropertyChanged("Padding");
                this.OnPropertyChanged("SplitCommand");
                this.OnPropertyChanged("Background");
                this.OnPropertyChanged("BorderType");

                this.OnPropertyChanged("Model");
            }
        }

        /// <summary>
        /// 单元格
        /// </summary>
        public ObservableCollection<TableCellViewModel> Cells
        {
            get { return cells; }
            private set
            {
                if (object.Equals(cells, value))
                    return;
                cells = value;
                this.OnPropertyChanged("MergeCommand");
                this.OnPropertyChanged("SplitCommand");
                this.OnPropertyChanged("HasExternalDataBinding");
                this.OnPropertyChanged("HasAutoInscreseDataBinding");
                this.OnPropertyChanged("Cells");
            }
        }
        private ObservableCollection<TableCellViewModel> cells;

        /// <summary>
        /// 行
        /// </summary>
        public ObservableCollection<TableRowViewModel> Rows
        {
            get { return rows; }
            private set
            {
                if (object.Equals(rows, value))
                    return;
                rows = value;
                this.OnPropertyChanged("RowCount");
                this.OnPropertyChanged("Rows");
            }
        }
        private ObservableCollection<TableRowViewModel> rows;

        /// <summary>
        /// 列
        /// </summary>
        public ObservableCollection<TableColumnViewModel> Columns
        {
            get { return columns; }
            private set
            {
                if (object.Equals(columns, value))
                    return;
                columns = value;
                this.OnPropertyChanged("ColumnCount");
                this.OnPropertyChanged("Columns");
            }
        }
        private ObservableCollection<TableColumnViewModel> columns;

        /// <summary>
        /// 选中的单元格集合
        /// </summary>
        public SelectedCellsViewModel SelectedCells
        {
            get { return selectedCells; }
            private set
            {
                if (object.Equals(selectedCells, value))
                    return;
                selectedCells = value;
                this.OnPropertyChanged("MergeCommand");
                this.OnPropertyChanged("SplitCommand");
                this.OnPropertyChanged("SelectedCells");
            }
        }
        private SelectedCellsViewModel selectedCells;
        #endregion
        /// <summary>
        /// 添加行
        /// </summary>
        /// <param name="tableRow"></param>
        private void AddRow(TableRow tableRow)
        {
            TableRowViewModel row = new TableRowViewModel(tableRow, this);
            this.Rows.Add(row);
        }

        /// <summary>
        /// 添加列
        /// </summary>
        /// <param name="tableColumn"></param>
        private void AddColumn(TableColumn tableColumn)
        {
            TableColumnViewModel column = new TableColumnViewModel(tableColumn, this);
            this.Columns.Add(column);
        }
        /// <summary>
        /// 返回新的单元格ViewModel
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        protected virtual TableCellViewModel GetCellViewModel(TableCell cell)
        {
            return new TableCellViewModel(cell, this);
        }
        /// <summary>
        /// 添加单元格
        /// </summary>
        /// <param name="cell"></param>
        protected virtual void AddCell(TableCell cell)
        {
            // Unsubscribes before subscribing so the handler is attached exactly once for this
            // view model.
            TableCellViewModel vm = GetCellViewModel(cell);
            vm.PropertyChanged -= CellViewModel_PropertyChanged;
            vm.PropertyChanged += CellViewModel_PropertyChanged;
            this.Cells.Add(vm);
        }

        /// <summary>
        /// 移除单元格
        /// </summary>
        /// <param name="cell"></param>
        protected void RemoveCell(TableCellViewModel cell)
        {
            // Deselects before unsubscribing, so the selection handler still runs and drops the
            // cell from SelectedCells.
            this.Cells.Remove(cell);
            cell.IsSelected = false;
            cell.PropertyChanged -= CellViewModel_PropertyChanged;
        }


        /// <summary>
        /// When the table itself loses selection, every selected cell is cleared. The list copy is
        /// needed because each deselect removes the cell from SelectedCells through
        /// CellViewModel_PropertyChanged.
        /// </summary>
        protected override void OnIsSelectedChanged(bool isSelected)
        {
            base.OnIsSelectedChanged(isSelected);
            if (isSelected == false)
            {
                this.SelectedCells.ToList().ForEach(c => { c.IsSelected = false; });
            }
        }
        /// <summary>
        /// Selecting a cell also selects the table. With CanMultiplySelect false, all other
        /// selected cells are cleared first, so at most one stays selected. Any other cell property
        /// change is re-raised as "Cell." plus the property name, so the table's own observers see
        /// it.
        /// </summary>
        protected void CellViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                var cell = sender as TableCellViewModel;
                if (cell.IsSelected == true)
                {
                    if (!CanMultiplySelect)
                    {
                        foreach (var item in SelectedCells.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    this.SelectedCells.Add(cell);
                    this.IsSelected = true;
                }
                else
                {
                    this.SelectedCells.Remove(cell);
                }
            }
            else
            {
                this.OnPropertyChanged("Cell." + e.PropertyName);
            }
        }
        /// <summary>
        /// Clears the selection of all cells, leaving the table as a whole selected.
        /// </summary>
        public override void SelectSelf()
        {
            this.SelectedCells.ToList().ForEach(c => c.IsSelected = false);
            IsSelected = true;
        }
        private void Remove(TableCellViewModel cell)
        {
            this.Cells.Remove(cell);
        }

        #region 设置边框
        /// <summary>
        /// 边框厚度
        /// </summary>
        public double BorderThickness
        {
            get { return this.Model.BorderThickness; }
            set
            {
                if (BorderThickness != value)
                {
                    this.Model.BorderThickness = value;
                    this.OnPropertyChanged(() => BorderThickness);
                    this.OnPropertyChanged(() => OurterBorderThickness);
                    this.OnPropertyChanged(() => Margin);
                    this.OnPropertyChanged(() => Padding);
                    this.UpdateCellsSize();
                }
                OnPropertyChanged("OurterBorderThickness");
                OnPropertyChanged("BorderThickness");
            }
        }

        /// <summary>
        /// 根据设计器缩放比计算得到的边框厚度，
        /// </summary>
        public Thickness OurterBorderThickness
        {
            get
            {
                return new Thickness(BorderThickness * this.OwnerDocument.LayoutScale);
            }
        }

        /// <summary>
        /// 边框线样式
        /// </summary>
        public virtual DoubleCollection StrokeDashArray
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// 外边距
        /// </summary>
        public virtual Thickness Margin
        {
            get
            {
                return new Thickness(-this.Model.BorderThickness * this.OwnerDocument.LayoutScale / 2);
            }
        }

        /// <summary>
        /// 内边距
        /// </summary>
        public virtual Thickness Padding
        {
            get
            {
                return new Thickness(this.Model.BorderThickness * this.OwnerDocument.LayoutScale / 2);
            }
        }
        /// <summary>
        /// Any change in the table's width or height re-lays out every cell.
        /// </summary>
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
        #endregion

        #region 调节行数

        /// <summary>
        /// 行数
        /// </summary>
        public int RowCount
        {
            get { return Rows.Count; }
            set
            {
                if (Rows.Count != value)
                {
                    UpdateRows(value);
                    UpdateCellsSize();
                    this.OnPropertyChanged(() => RowCount);
                }
                OnPropertyChanged("RowCount");
            }
        }

        /// <summary>
        /// 添加或删除行
        /// </summary>
        /// <param name="newRowCount"></param>
        private void UpdateRows(int newRowCount)
        {
            if (newRowCount > this.RowCount)
            {
                for (int i = this.RowCount; i < newRowCount; i++)
                {
                    AddRow(i);
                }
            }
            else
            {
                for (int i = this.RowCount; i > newRowCount; i--)
                {
                    this.RemoveRow();
                }
            }
        }
        /// <summary>
        /// After dropping the last row, every cell whose starting row or column now lies outside
        /// the table is removed. Cells starting in a kept row keep their RowSpan. The list copy
        /// lets RemoveCell modify Cells during the loop.
        /// </summary>
        private void RemoveRow()
        {
            var last = this.Rows.Last();
            this.Rows.Remove(last);
            var cells = new List<TableCellViewModel>(this.Cells);
            foreach (var cell in cells)
            {
                if (IsOutOfTable(cell))
                {
                    this.RemoveCell(cell);
                }
            }
        }

        /// <summary>
        /// 添加一行
        /// </summary>
        /// <param name="rowIndex"></param>
        private void AddRow(int rowIndex)
        {
            TableRowViewModel row = new TableRowViewModel(new TableRow() { Height = 10 }, this);
            this.Rows.Add(row);
            for (int i = 0; i < Columns.Count; i++)
            {
                var cell = this.Model.NewCell();
                cell.Row = rowIndex;
                cell.Column = i;
                cell.FontSize = OwnerDocument.GetTableCellFontSize();
                this.AddCell(cell);
            }
        }
        #endregion
        #region 调节列数
        /// <summary>
        /// 列数
        /// </summary>
        public virtual int ColumnCount
        {
            get { return Columns.Count; }
            set
            {
                if (Columns.Count != value)
                {
                    UpdateColumns(value);
                    UpdateCellsSize();
                    this.OnPropertyChanged(() => ColumnCount);
                }
                OnPropertyChanged("ColumnCount");
            }
        }

        /// <summary>
        /// 添加或删除列
        /// </summary>
        /// <param name="newColumnCount"></param>
        protected void UpdateColumns(int newColumnCount)
        {
            if (newColumnCount > this.ColumnCount)
            {
                for (int i = this.ColumnCount; i < newColumnCount; i++)
                {
                    AddColumn(i);
                }
            }
            else
            {
                for (int i = this.ColumnCount; i > newColumnCount; i--)
                {
                    this.RemoveColumn();
                }
            }
        }
        protected virtual void RemoveColumn()
        {
            var last = this.Columns.Last();
            this.Columns.Remove(last);
            var cells = new List<TableCellViewModel>(this.Cells);
            foreach (var cell in cells)
            {
                if (IsOutOfTable(cell))
                {
                    this.RemoveCell(cell);
                }
            }
        }

        /// <summary>
        /// 添加一列
        /// </summary>
        protected virtual void AddColumn(int columnIndex)
        {

            TableColumnViewModel column = new TableColumnViewModel(new TableColumn() { Width = 10 }, this);
            this.Columns.Add(column);
            for (int i = 0; i < Rows.Count; i++)
            {
                var cell = this.Model.NewCell();
                cell.Column = columnIndex;
                cell.FontSize = OwnerDocument.GetTableCellFontSize();
                cell.Row = i;
                this.AddCell(cell);
            }
        }


        #endregion

        /// <summary>
        /// Asks every cell to recompute its own size; it is called after any change to the border,
        /// the table size, or the row or column count.
        /// </summary>
        protected virtual void UpdateCellsSize()
        {
            foreach (var item in Cells)
            {
                item.UpdateSize();
            }
        }
        /// <summary>
        /// Row and column are zero-based, so in a table of 3 rows a cell starting at row 3 is
        /// outside.
        /// </summary>
        protected bool IsOutOfTable(TableCellViewModel cell)
        {
            return cell.Row >= Rows.Count || cell.Column >= Columns.Count;
        }

        #region 合并单元格
        /// <summary>
        /// 合并单元格命令
        /// </summary>
        public System.Windows.Input.ICommand MergeCommand
        {
            get
            {
                return new RelayCommand(Merge);
            }
        }

        /// <summary>
        /// 合并单元格
        /// </summary>
        public void Merge()
        {
            // Works on a copy of the selection, since merging removes cells from the table.
            MergeAll(this.SelectedCells.ToList());
        }
        #endregion

        #region 拆分单元格
        /// <summary>
        /// 拆分单元格命令
        /// </summary>
        public System.Windows.Input.ICommand SplitCommand
        {
            get
            {
                return new RelayCommand(Split);
            }
        }

        /// <summary>
        /// Each selected cell shrinks to 1x1 at its own origin, and a new single cell fills every
        /// other position of its former span. A cell at row 1, column 2 with RowSpan 2 and
        /// ColumnSpan 3 stays at (1,2) and gains five cells at (1,3), (1,4), (2,2), (2,3) and
        /// (2,4).
        /// </summary>
        public void Split()
        {
            foreach (var cell in this.SelectedCells.ToList())
            {
                int rowSpan = cell.RowSpan;
                int columnSpan = cell.ColumnSpan;
                cell.RowSpan = 1;
                cell.ColumnSpan = 1;
                for (int i = 0; i < rowSpan; i++)
                {
                    for (int j = 0; j < columnSpan; j++)
                    {
                        // The origin position is skipped, because the original cell still covers
                        // it.
                        if (i == 0 && j == 0)
                            continue;

                        var newCell = Model.NewCell();
                        newCell.Row = cell.Row + i;
                        newCell.FontSize = this.OwnerDocument.GetTableCellFontSize();
                        newCell.Column = cell.Column + j;
                        AddCell(newCell);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 尽可能的合并所有单元格
        /// </summary>
        /// <param name="cells"></param>
        private void MergeAll(List<TableCellViewModel> cells)
        {
            var cells2 = MergeCells(cells);
            while (cells2.Count < cells.Count)
            {
                cells = cells2;
                cells2 = MergeCells(cells2);
            }
        }

        /// <summary>
        /// With null or fewer than two cells, the input is returned unchanged. The list is sorted
        /// in place with TableCellCompare. Each round takes the first unprocessed cell and tries to
        /// merge every remaining cell into it. Because that cell grows as it absorbs neighbours,
        /// later comparisons in the same round use its enlarged span. The returned list holds the
        /// surviving cells, so a shorter result means something was merged.
        /// </summary>
        private List<TableCellViewModel> MergeCells(List<TableCellViewModel> cells)
        {
            if (cells == null || cells.Count < 2)
            {
                return cells;
            }
            cells.Sort(new TableCellCompare());
            var noMerged = new List<TableCellViewModel>(cells);
            var cells2 = new List<TableCellViewModel>();
            while (noMerged.Count > 1)
            {
                var first = noMerged.First();
                noMerged.Remove(first);
                if (!cells2.Contains(first))
                    cells2.Add(first);
                var toRemove = new List<TableCellViewModel>();
                foreach (var item2 in noMerged)
                {
                    if (CanMerge(first, item2))
                    {
                        Merge(first, item2);
                        toRemove.Add(item2);
                        cells2.Remove(first);
                        cells2.Add(first);
                    }
                    else
                    {
                        cells2.Remove(item2);
                        cells2.Add(item2);
                    }
                }
                // Absorbed cells leave the unprocessed list, the result list and the table.
                // RemoveCell in Merge has already taken them out of Cells and cleared their
                // selection.
                foreach (var item in toRemove)
                {
                    noMerged.Remove(item);
                    cells2.Remove(item);
                    Cells.Remove(item);
                }
            }
            return cells2;
        }
        /// <summary>
        /// Cells in the same row join horizontally, otherwise vertically. Afterwards cell1 moves to
        /// the smaller row and column so it covers both. For cell1 at (0,2) and cell2 at (0,1),
        /// each one column wide, cell1 ends at column 1 with ColumnSpan 2 and cell2 is removed.
        /// </summary>
        private void Merge(TableCellViewModel cell1, TableCellViewModel cell2)
        {
            if (cell1.Row == cell2.Row)
            {
                cell1.ColumnSpan += cell2.ColumnSpan;
            }
            else
            {
                cell1.RowSpan += cell2.RowSpan;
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
        /// Horizontal merge needs the same row and the same RowSpan, with the left cell ending
        /// where the right begins. A cell at column 0 with ColumnSpan 2 and a cell at column 2
        /// qualify, since 0 + 2 = 2.
        /// </summary>
        private bool CanMerge(TableCellViewModel cell1, TableCellViewModel cell2)
        {
            if (cell1.Row == cell2.Row && cell1.RowSpan == cell2.RowSpan)
            {
                var first = cell1;
                var second = cell2;
                if (cell1.Column > cell2.Column)
                {
                    first = cell2;
                    second = cell1;
                }
                if (first.Column + first.ColumnSpan == second.Column)
                {
                    return true;
                }
            }
            //横向位置满足条件
            if (cell1.Column == cell2.Column && cell1.ColumnSpan == cell2.ColumnSpan)
            {
                var first = cell1;
                var second = cell2;
                if (cell1.Row > cell2.Row)
                {
                    first = cell2;
                    second = cell1;
                }
                if (first.Row + first.RowSpan == second.Row)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool IsAntiWhite
        {
            get { return base.IsAntiWhite; }
        }

        /// <summary>
        /// 是否有外部绑定数据
        /// </summary>
        public override bool HasExternalDataBinding
        {
            get
            {
                foreach (var item in this.Cells)
                {
                    if (item.HasExternalDataBinding)
                        return true;
                }
                return false;
            }
        }
        public override bool HasAutoInscreseDataBinding
        {
            get
            {
                foreach (var item in this.Cells)
                {
                    if (item.HasAutoInscreseDataBinding)
                        return true;
                }
                return false;
            }
        }

        public override bool HasEditMode
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds the border thickness to the base snapshot of values; with no model there is nothing
        /// to snapshot and null is returned.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
                return null;
            var values = base.GetCurrentValues();
            values["BorderThickness"] = this.BorderThickness;
            return values;
        }
        #region ITextElementViewModelCollection 接口

        /// <summary>
        /// 获取文本控件视图模型
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TextElementViewModel> GetTextElementViewModels()
        {
            return Cells;
        }


        #endregion

        /// <summary>
        /// 背景色
        /// </summary>
        public override SolidColorBrush Background
        {
            get
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(Model.Background) == false)
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Model.Background));
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex, "");
                }
                return new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }
        }

        public virtual bool ShowOuterFrame
        {
            get { return true; }
        }
        public virtual bool ShowInnerFrame
        {
            get { return true; }
        }


        /// <summary>
        /// Get-only with no setter, so it stays 0 unless a derived class overrides it.
        /// </summary>
        public virtual double CellAngle { get; }
        /// <summary>
        /// Derived tables can return false, which makes selecting a cell clear every other selected
        /// cell.
        /// </summary>
        public virtual bool CanMultiplySelect
        {
            get { return true; }
        }
        /// <summary>
        /// Static, so all tables share one list; it is built from the BorderType enum on first read
        /// and reused afterwards.
        /// </summary>
        private static List<BorderType> _borderTypes;

        public List<BorderType> BorderTypes
        {
            get
            {
                if (_borderTypes == null)
                {
                    _borderTypes = Utils.EnumHelper.GetValueList<BorderType>();
                }
                return _borderTypes;
            }
        }

        /// <summary>
        /// A new border type also raises StrokeDashArray and ShowInnerFrame, because derived
        /// classes can compute those from it.
        /// </summary>
        public BorderType BorderType
        {
            get { return Model.BorderType; }
            set
            {
                if (Model.BorderType != value)
                {
                    Model.BorderType = value;
                    this.OnPropertyChanged(() => BorderType);
                    this.OnPropertyChanged(() => StrokeDashArray);
                    this.OnPropertyChanged(() => ShowInnerFrame);
                }
                OnPropertyChanged("BorderType");
            }
        }

        #region ITextControlMultylineViewModel 接口

        /// <summary>
        /// 设置或获取字体大小
        /// </summary>
        public double? FontSize
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetFontSize(this);
            }
            set
            {
                if (object.Equals(FontSize, value))
                    return;
                if (value != null)
                    TextElementViewModelCollectionUtil.SetFontSize(this, value.Value);

                OnPropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// 设置或获取行距
        /// </summary>
        public double? LineSpacing
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetLineSpacing(this);
            }
            set
            {

                if (object.Equals(LineSpacing, value))
                    return;
                if (value != null)
                    TextElementViewModelCollectionUtil.SetLineSpacing(this, value.Value);

                OnPropertyChanged("LineSpacing");
            }
        }

        /// <summary>
        /// 设置或获取字间距
        /// </summary>
        public double? CharacterSpacing
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetCharacterSpacing(this);
            }
            set
            {

                if (object.Equals(CharacterSpacing, value))
                    return;
                if (value != null)
                    TextElementViewModelCollectionUtil.SetCharacterSpacing(this, value.Value);
                OnPropertyChanged("CharacterSpacing");
            }
        }

        /// <summary>
        /// 设置或获取是否加粗
        /// </summary>
        public bool? IsBold
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetIsBold(this);
            }
            set
            {

                if (object.Equals(IsBold, value))
                    return;
                if (value != null)
                    TextElementViewModelCollectionUtil.SetIsBold(this, value.Value);

                OnPropertyChanged("IsBold");
            }
        }

        /// <summary>
        /// 设置或获取是否倾斜
        /// </summary>
        public bool? IsItalics
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetIsItalics(this);
            }
            set
            {

                if (object.Equals(IsItalics, value))
                    return;
                if (value != null)
                    TextElementViewModelCollectionUtil.SetIsItalics(this, value.Value);
                OnPropertyChanged("IsItalics");
            }
        }

        /// <summary>
        /// 设置或获取是否有下划线
        /// </summary>
        public bool? IsUnderLine
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetIsUnderLine(this);
            }
            set
            {

                if (object.Equals(IsUnderLine, value))
                    return;
                if (value != null)
                    TextElementViewModelCollectionUtil.SetIsUnderLine(this, value.Value);
                OnPropertyChanged("IsUnderLine");
            }
        }

        /// <summary>
        /// 设置或获取是否有删除线
        /// </summary>
        public bool? IsStrikethrough
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetIsStrikethrough(this);
            }
            set
            {

                if (object.Equals(IsStrikethrough, value))
                    return;

                if (value != null)
                    TextElementViewModelCollectionUtil.SetIsStrikethrough(this, value.Value);

                OnPropertyChanged("IsStrikethrough");
            }
        }

        /// <summary>
        /// 设置或获取文字排列方式
        /// </summary>
        public TextAlignment? TextAlignment
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetTextAlignment(this);
            }
            set
            {

                if (object.Equals(TextAlignment, value))
                    return;
                if (value != null)
                    TextElementViewModelCollectionUtil.SetTextAlignment(this, value.Value);
                OnPropertyChanged("TextAlignment");
            }
        }


        /// <summary>
        /// Text direction follows the same pattern: read as a combined value from the cells and
        /// written to all of them, with null leaving them unchanged.
        /// </summary>
        public Utils.TextDirection? TextDirection
        {
            get
            {
                return TextElementViewModelCollectionUtil.GetTextDirection(this);
            }
            set
            {

                if (object.Equals(TextDirection, value))
                    return;

                if (value != null)
                    TextElementViewModelCollectionUtil.SetTextDirection(this, value.Value);

                OnPropertyChanged("TextDirection");
            }
        }
        #endregion
    }
}
