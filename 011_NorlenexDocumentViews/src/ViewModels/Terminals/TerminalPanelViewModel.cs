/*
 * Models a terminal strip as a table whose cells are terminals, with each cell view model being a
 * TerminalViewModel. Per-terminal width and height live on the element model, and the panel's
 * overall Width and Height follow from them. Width flows both ways: setting TerminalWidth resizes
 * every column and the panel, while a width change made on the panel is spread evenly over the
 * columns when they are all equal. The public fields selctColumn, TerminalTextData and
 * TerminalBindingType are state shared by every terminal view model of the panel. Created terminal
 * view models are cached, so AddColumn can reattach them instead of creating new cells.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.ViewModels.Tables;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Elements.Terminals;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements.Terminals;
using Norlenex.Documents.Elements.Tables;

namespace Norlenex.Document.Views.ViewModels.Terminals
{
    public class TerminalPanelViewModel : TableViewModel
    {

        /// <summary>
        /// Every view model made by GetCellViewModel is added here. AddColumn looks entries up by
        /// Column and Row to reuse them.
        /// </summary>
        protected List<TableCellViewModel> terminalVMsCache = new List<TableCellViewModel>();

        /// <summary>
        /// True only while the ColumnCount setter recomputes Width. It tells OnWidthChanged not to
        /// spread that width back over the columns.
        /// </summary>
        private bool _updateWidthByColumnCount;
             /// <summary>
        /// 下拉框选中名称
        /// </summary>
        public string selctColumn;
        /// <summary>
        /// 终端绑定输出方式
        /// </summary>
        public DataBindingType TerminalTextData;
        /// <summary>
        /// Read and written by every TerminalViewModel through its BindingType property, so all
        /// terminals of a panel share one value.
        /// </summary>
        public DataBindingType TerminalBindingType;
        public TerminalPanelViewModel(TerminalPanelElement element, DocumentViewModel parent)
            : base(element, parent)
        {

        }       



        /// <summary>
        /// Creates each cell as a terminal view model and records it in the cache before returning
        /// it.
        /// </summary>
        protected override TableCellViewModel GetCellViewModel(TableCell cell)
        {
            var terminalVM = new TerminalViewModel(cell as Terminal, this);
            terminalVMsCache.Add(terminalVM);
            return terminalVM;
        }

        /// <summary>
        /// The column name is stored only when the parent document has external data. Otherwise the
        /// call changes nothing.
        /// </summary>
        public override void DataBindingExcel(string value)
        {
                if (Parent.ExternalData != null)
                {
                    DataBindingColumnName = value;

                }

        }

        /// <summary>
        /// Typed view of the base model. It returns null if the model is not a
        /// TerminalPanelElement.
        /// </summary>
        public new TerminalPanelElement Model
        {
            get => base.Model as TerminalPanelElement;
            set => base.Model = value;
        }

        /// <summary>
        /// Values above 80 are capped, so 120 becomes 80. Width is then recomputed as the sum of
        /// the column widths while the flag is set, so OnWidthChanged keeps the per-terminal width.
        /// </summary>
        public override int ColumnCount
        {
            get => base.ColumnCount;
            set
            {
                if (value > 80)
                {
                    value = 80;
                }
              
                base.ColumnCount = value;

               

                _updateWidthByColumnCount = true;
                this.Width = this.Columns.Sum(c => c.Width.Value);
                _updateWidthByColumnCount = false;
                // Passing selctColumn back through the first cell makes its setter refill the new
                // set of cells from external data. The value is unchanged, so that setter does not
                // resize ColumnCount again.
                if(TerminalTextData == DataBindingType.ExternalData && Cells[0] != null)
                {
                    Cells[0].DataBindingColumnName = selctColumn;
                }
              
            }
        }

        /// <summary>
        /// The value is rounded first, so 12.6 becomes 13. Unchanged or non-positive values are
        /// ignored. Otherwise every column gets a star width of 13 and every cell model gets width
        /// 13. With 5 columns, the panel Width becomes 65.
        /// </summary>
        public double TerminalWidth
        {
            get => this.Model.TerminalWidth;
            set
            {
                value = Math.Round(value);
                if (this.Model.TerminalWidth != value && value > 0)
                {
                    this.Model.TerminalWidth = value;

                    foreach (var column in this.Columns)
                    {
                        column.Width = new GridLength(value, GridUnitType.Star);
                    }

                    foreach (var cell in this.Cells)
                    {
                        cell.Model.Width = value;
                    }
                    this.Width = value * ColumnCount;

                    this.OnPropertyChanged(nameof(TerminalWidth));
                }
            }
        }

        /// <summary>
        /// Non-positive or unchanged heights are ignored. Otherwise the panel Height becomes the
        /// terminal height times RowCount, so 20 over 3 rows gives 60.
        /// </summary>
        public double TerminalHeight
        {
            get => this.Model.TerminalHeight;
            set
            {
                if (this.Model.TerminalHeight != value && value > 0)
                {
                    this.Model.TerminalHeight = value;

                    this.Height = value * RowCount;

                    this.OnPropertyChanged(nameof(TerminalHeight));
                }
            }
        }


        /// <summary>
        /// Stored on the element model. The notification is raised only when the value actually
        /// changes.
        /// </summary>
        public override bool ShowOuterFrame
        {
            get => this.Model.ShowOuterFrame;
            set
            {
                if (this.Model.ShowOuterFrame != value)
                {
                    this.Model.ShowOuterFrame = value;

                    this.OnPropertyChanged(nameof(ShowOuterFrame));
                }
            }
        }

        public override Thickness Padding => new Thickness(0.2);

        /// <summary>
        /// No border gives no dash pattern. Any other border type gets a new 1-on, 1-off dotted
        /// pattern on every read.
        /// </summary>
        public override AvaloniaList<double> StrokeDashArray
        {
            get
            {
                if (this.BorderType == BorderType.None)
                {
                    return null;
                }
                AvaloniaList<double> strokeDashArray = new AvaloniaList<double>();
                strokeDashArray.Add(1.0);
                strokeDashArray.Add(1.0);
                return strokeDashArray;
            }
        }

        /// <summary>
        /// The inner frame follows the border type: it is hidden only for BorderType.None.
        /// </summary>
        public override bool ShowInnerFrame
        {
            get
            {
                if (BorderType == BorderType.None)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Static, so every panel shares one list of enum values. It is filled on the first read of
        /// TerminalDirections.
        /// </summary>
        private static List<TerminalDirection> _terminalDirections;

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

        /// <summary>
        /// CellAngle is derived from the direction, so its change is announced along with the
        /// direction.
        /// </summary>
        public TerminalDirection TerminalDirection
        {
            get => this.Model.TerminalDirection;
            set
            {
                if (this.Model.TerminalDirection != value)
                {
                    this.Model.TerminalDirection = value;

                    this.OnPropertyChanged(nameof(TerminalDirection));
                    this.OnPropertyChanged(nameof(CellAngle));
                }
            }
        }

        /// <summary>
        /// Vertical terminals rotate their cell content by 270 degrees. Every other direction uses
        /// 0.
        /// </summary>
        public override double CellAngle
        {
            get
            {
                if (this.TerminalDirection == TerminalDirection.Vertical)
                {
                    return 270;
                }

                return 0;
            }
        }


        public override bool CanMultiplySelect => false;

        /// <summary>
        /// Called by a terminal after it changes its own column width. The panel width becomes the
        /// sum of the columns, so widths 10, 10 and 14 give 34.
        /// </summary>
        public void OnTerminalWidthChanged()
        {
            double width = Columns.Sum(c => c.Width.Value);
            this.Width = width;
        }


        /// <summary>
        /// After the base handling, the width is skipped while ColumnCount is recomputing it.
        /// Otherwise it is spread back only when all columns share one width. The lookup finds the
        /// first column that differs, and null means the widths are uniform. A new width of 100
        /// over 4 equal columns makes TerminalWidth 25 and sets each column model to 25. Unequal
        /// columns are left as they are.
        /// </summary>
        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);

            if (_updateWidthByColumnCount)
            {
                return;
            }

            var firstWidth = this.Columns.First().Width.Value;
            var sameValue = this.Columns.FirstOrDefault(c => c.Width.Value != this.Columns.First().Width.Value);



            if (sameValue == null)

            {
                this.Model.TerminalWidth = newWidth / ColumnCount;

                foreach (var column in this.Columns)
                {
                    column.Model.Width = this.Model.TerminalWidth;

                    column.OnPropertyChanged(nameof(TableColumnViewModel.Width));
                }

                this.OnPropertyChanged(nameof(this.TerminalWidth));
            }
        }

        /// <summary>
        /// The per-terminal height is taken from the new panel height, so a Height of 60 over 3
        /// rows gives 20.
        /// </summary>
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);

            this.Model.TerminalHeight = this.Height / this.RowCount;
            this.OnPropertyChanged(nameof(this.TerminalHeight));
        }



        /// <summary>
        /// The new column takes the current TerminalWidth and is appended to Columns. For each row,
        /// a cached view model at this column and row is reattached. Its handler is removed before
        /// it is added, so it is subscribed only once. When no cached model exists, a new model
        /// cell is made with the document's table-cell font size and added.
        /// </summary>
        protected override void AddColumn(int columnIndex)
        {
            var column = new TableColumnViewModel(new TableColumn
            {
                Width = TerminalWidth
            }, this);
            Columns.Add(column);

            for (int row = 0; row < this.Rows.Count; row++)
            {
                var cellVM = this.terminalVMsCache.FirstOrDefault(v => v.Column == columnIndex && v.Row == row);
                if (cellVM != null)
                {
                    cellVM.PropertyChanged -= CellViewModel_PropertyChanged;
                    cellVM.PropertyChanged += CellViewModel_PropertyChanged;
                    Cells.Add(cellVM);
                }
                else
                {
                    var cell = this.Model.NewCell();
                    cell.Column = columnIndex;
                    cell.FontSize = OwnerDocument.GetTableCellFontSize();
                    cell.Row = row;

                    this.AddCell(cell);
                }

            }
        }


    }
}
