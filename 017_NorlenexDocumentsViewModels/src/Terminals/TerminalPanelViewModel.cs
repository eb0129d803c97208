/*
 * Shows a terminal strip as a table in which each column is one terminal, and keeps the element's
 * terminal width and height in step with the panel size. Cell view models are made as
 * TerminalViewModel instances and cached, so a column that is added again gets its earlier cells
 * back. Setting TerminalWidth resizes every column and the panel. A panel resize is split evenly
 * over the columns, but only while they all share one width. The terminal cells read and write the
 * public fields selctColumn, TerminalBindingType and TerminalTextData, so these hold state shared
 * by the whole strip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Norlenex.Documents;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Tables;
using Norlenex.Documents.Elements.Terminals;
using Norlenex.Documents.SerialNumbers;
using Norlenex.Documents.ViewModels.Tables;
using Norlenex.Languages;
using Utils;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.ViewModels.SerialNumbers;


namespace Norlenex.Documents.ViewModels.Terminals
{
    /// <summary>
    /// 端子行。一列表示一个端子
    /// 列宽是实际端子的宽度
    /// </summary>
    public class TerminalPanelViewModel : TableViewModel
    {
        /// <summary>
        /// When true, OnWidthChanged does only the base handling.
        /// </summary>
        private bool _updateWidthByColumnCount;
        /// <summary>
        /// Data column the terminal cells fill from; while it is null,
        /// TerminalViewModel.UpdateTerminal does nothing.
        /// </summary>
        public string selctColumn = null;
        public DataBindingType TerminalTextData = DataBindingType.None;
        public DataBindingType TerminalBindingType;
        /// <summary>
        /// Holds every cell view model made by GetCellViewModel; AddColumn searches it before it
        /// creates a new cell.
        /// </summary>
        protected List<TableCellViewModel> terminalVMsCache = new List<TableCellViewModel>();

        public TerminalPanelViewModel(TerminalPanelElement element, DocumentViewModel parent)
            : base(element, parent)
        {

        }

        protected override TableCellViewModel GetCellViewModel(TableCell cell)
        {
            var rst = new TerminalViewModel(cell as Terminal, this);
            terminalVMsCache.Add(rst);
            return rst;
        }
        public override void DataBindingExcel(string value)
        {
            // The column name is only kept while the document has external data.
            if (Parent.ExternalData != null)
            {
                this.DataBindingColumnName = value;
            }
        }

        #region Properties

        /// <summary>
        /// 表格的Model
        /// </summary>
        public new TerminalPanelElement Model
        {
            get { return base.Model as TerminalPanelElement; }
            set
            {
                if (object.Equals(Model, value))
                {
                    return;
                }
                base.Model = value;
                OnPropertyChanged("TerminalWidth");
                OnPropertyChanged("TerminalHeight");
                OnPropertyChanged("ShowOuterFrame");
                OnPropertyChanged("TerminalDirection");
                OnPropertyChanged("CellAngle");
                OnPropertyChanged("Model");
            }
        }
        public override int ColumnCount
        {
            get
            {
                return base.ColumnCount;
            }
        }
        public double TerminalWidth
        {
            get
            {
                return Model.TerminalWidth;
            }
            set
            {
                // The check runs before rounding, so a value that rounds to the stored width stops
                // at the next check instead.
                if (TerminalWidth == value)
                {
                    return;
                }
                // Math.Round defaults to banker's rounding, so 29.6 becomes 30 and 2.5 becomes 2;
                // zero or negative results are rejected below.
                value = Math.Round(value);
                if (Model.TerminalWidth != value && value > 0)
                {
                    Model.TerminalWidth = value;
                    foreach (var item in Columns)
                    {
                        item.Width = new GridLength(value, GridUnitType.Star);
                    }
                    foreach (var cell in Cells)
                    {
                        cell.Model.Width = value;
                    }

                    // Panel width is the terminal width times the column count, e.g. 30 × 4 = 120.
                    this.Width = value * this.ColumnCount;
                    OnPropertyChanged(() => TerminalWidth);
                }
                // Raised even when the value was unchanged or rejected, so a bound editor re-reads
                // and shows the stored width.
                OnPropertyChanged("TerminalWidth");
            }
        }
        public double TerminalHeight
        {
            get { return Model.TerminalHeight; }
            set
            {
                if (Model.TerminalHeight != value && value > 0)
                {
                    Model.TerminalHeight = value;
                    // Each row gets the terminal height, e.g. 20 × 3 rows = 60.
                    this.Height = value * this.RowCount;
                    OnPropertyChanged(() => TerminalHeight);
                }
                OnPropertyChanged("TerminalHeight");
            }
        }
        
        /// <summary>
        /// 是否显示外边框
        /// </summary>
        public override bool ShowOuterFrame
        {
            get
            {
                return Model.ShowOuterFrame;
            }
            set
            {
                if (Model.ShowOuterFrame != value)
                {
                    Model.ShowOuterFrame = value;
                    OnPropertyChanged(() => ShowOuterFrame);
                }
                OnPropertyChanged("ShowOuterFrame");
            }
        }
        public override Thickness Padding
        {
            get { return new Thickness(0.2); }
        }
        public override DoubleCollection StrokeDashArray
        {
            get
            {
                // Solid borders get no dash pattern; any other type is drawn with dashes and gaps
                // of one unit each.
                if (BorderType == Documents.Elements.Tables.BorderType.Solid)
                {
                    return null;
                }
                else
                {
                    return new DoubleCollection() { 1, 1 };
                }
            }
        }
        public override bool ShowInnerFrame
        {
            get
            {
                // Inner lines are hidden only for BorderType.None.
                if (this.BorderType == Documents.Elements.Tables.BorderType.None)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Static, so the list of enum values is built once and shared by all panels.
        /// </summary>
        private static List<TerminalDirection> _terminalDirections = null;
        public List<TerminalDirection> TerminalDirections
        {
            get
            {
                if (_terminalDirections == null)
                {
                    _terminalDirections = EnumHelper.GetValueList<TerminalDirection>();
                }
                return _terminalDirections;
            }
        }
        public TerminalDirection TerminalDirection
        {
            get
            {
                return Model.TerminalDirection;
            }
            set
            {
                if (Model.TerminalDirection != value)
                {
                    Model.TerminalDirection = value;
                    OnPropertyChanged(() => TerminalDirection);
                    OnPropertyChanged(() => CellAngle);
                }
                // CellAngle follows the direction, so both are announced even when nothing
                // changed.
                OnPropertyChanged("CellAngle");
                OnPropertyChanged("TerminalDirection");
            }
        }
        public override double CellAngle
        {
            get
            {
                // Top-to-bottom terminals are rotated by 270 degrees; every other direction uses
                // 0.
                if (TerminalDirection == TerminalDirection.TopToBottom)
                {
                    return 270;
                }
                return 0;
            }
        }
        public override bool CanMultiplySelect
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// 端子宽度修改， 反应到整个表格
        /// </summary>
        public void OnTerminalWidthChanged()
        {
            // Used after one terminal's column was resized on its own; the panel width becomes the
            // plain sum of the columns, e.g. 30 + 30 + 45 = 105.
            var w = Columns.Sum(c => c.Width.Value);
            this.Width = w;
        }

        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            if (_updateWidthByColumnCount)
            {
                return;
            }
            // First needs at least one column. Widths are only spread again when every column
            // matches the first; columns sized one by one are left alone.
            var column1 = this.Columns.First().Width.Value;
            var hasOtherColumn = this.Columns.FirstOrDefault(cr => cr.Width.Value != column1) != null;
            if (hasOtherColumn == false)
            {
                    // Even split: a new width of 120 over 4 columns gives 30 per terminal.
                    this.Model.TerminalWidth = newWidth / this.ColumnCount;
                    foreach (var column in Columns)
                    {
                        column.Model.Width = this.Model.TerminalWidth;
                        // The column's model was written directly, so its view model is told to
                        // re-read Width.
                        column.OnPropertyChanged("Width");
                    }
                    OnPropertyChanged(() => TerminalWidth);
                }
        }

        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            // Each row gets an equal share, e.g. 60 over 3 rows gives 20.
            Model.TerminalHeight = this.Height / this.RowCount;
            OnPropertyChanged(() => TerminalHeight);
        }

        protected override void AddColumn(int columnIndex)
        {
            var column = new TableColumnViewModel(new TableColumn() { Width = this.TerminalWidth }, this);
            this.Columns.Add(column);

            for (int rowIndex = 0; rowIndex < this.Rows.Count; rowIndex++)
            {
                // A cached cell for this column and row is reused instead of making a new one.
                var cellVm = terminalVMsCache.FirstOrDefault((v) => { return v.Column == columnIndex && v.Row == rowIndex; });
                if (cellVm != null)
                {
                    // Removing the handler first keeps it attached only once, even if it was
                    // already subscribed.
                    cellVm.PropertyChanged -= CellViewModel_PropertyChanged;
                    cellVm.PropertyChanged += CellViewModel_PropertyChanged;
                    this.Cells.Add(cellVm);
                }
                else
                {
                    // With no cached cell, a new cell is created with the document's table cell
                    // font size.
                    var cell = Model.NewCell();
                    cell.Column = columnIndex;
                    cell.FontSize = this.OwnerDocument.GetTableCellFontSize();
                    cell.Row = rowIndex;
                    this.AddCell(cell);
                }
            }
        }

        #endregion
    }
}
