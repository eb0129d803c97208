/*
 * Wraps one TableCell model as a text element with table layout and selection behaviour. Row,
 * Column and the two spans read and write the model directly. BorderRow and BorderColumn derive
 * the last row and column the cell occupies from those values, so each layout setter also
 * announces the matching border property. Select and MutilSelect change the selection in the
 * parent table's SelectedCells, and UpdateSize works out the cell's width and height from the
 * parent's size, border thickness and row and column counts. GetCurrentValues adds the layout
 * values to the base snapshot.
 */
namespace Norlenex.Documents.ViewModels.Tables
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Norlenex.Documents.Elements.Tables;
    using Norlenex.Documents.ViewModels.DataBindings;

    /// <summary>
    /// 表格单元格视图模型基类
    /// </summary>
    public class TableCellViewModel : TextElementViewModel
    {
        /// <summary>
        /// Table or panel that contains the cell; it supplies the selection list and the dimensions
        /// that UpdateSize uses.
        /// </summary>
        private TableViewModel _parent;
        private TableCell _model;

        /// <summary>
        /// 创建表格单元格视图模型
        /// </summary>
        /// <param name="tableCell">单元格实体</param>
        /// <param name="parent">表格实体</param>
        public TableCellViewModel(TableCell tableCell, TableViewModel parent)
            : base(tableCell, parent.OwnerDocument)
        {
            // Model and Parent are assigned before the data binding is built and before the value
            // snapshot is taken, so both see a fully linked cell.
            this.Model = tableCell;
            this.Parent = parent;
            if (tableCell.DataBinding != null)
            {
                // Only a model that carries a data binding gets a binding view model.
                this.DataBinding = DataBindingFactory.GetViewModel(tableCell.DataBinding, this);
            }

            // Records the starting property values, including the layout values added by
            // GetCurrentValues.
            this.SaveCurrentValues();
        }

        /// <summary>
        /// 单元格距离边框距离
        /// </summary>
        public virtual Thickness Padding
        {
            get
            {
                // One unit on every side; UpdateSize subtracts it from the computed cell size.
                return new Thickness(1);
            }
        }

        /// <summary>
        /// 单元格外边距
        /// </summary>
        public virtual Thickness Margin
        {
            get
            {
                return new Thickness(0.5);
            }
        }

        /// <summary>
        /// 单元格所在的容器面板。例如<see cref="TableViewModel"/>和<see cref="Terminals.TerminalPanelViewModel"/>。
        /// </summary>
        public TableViewModel Parent
        {
            get
            {
                return this._parent;
            }

            private set
            {
                if (Equals(this._parent, value))
                {
                    return;
                }

                this._parent = value;
                this.OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// 单元格的数据实体
        /// </summary>
        public TableCell Model
        {
            get
            {
                return this._model;
            }

            private set
            {
                if (Equals(this._model, value))
                {
                    return;
                }

                this._model = value;
                // Every layout property reads from the model, so replacing the model announces all
                // of them.
                this.OnPropertyChanged("Row");
                this.OnPropertyChanged("BorderRow");
                this.OnPropertyChanged("Column");
                this.OnPropertyChanged("BorderColumn");
                this.OnPropertyChanged("RowSpan");
                this.OnPropertyChanged("ColumnSpan");
                this.OnPropertyChanged("Model");
            }
        }

        #region 布局
        /// <summary>
        /// 行号，从1开始
        /// </summary>
        public int Row
        {
            get
            {
                return this.Model.Row;
            }

            set
            {
                if (this.Model.Row != value)
                {
                    this.Model.Row = value;
                    this.OnPropertyChanged(() => this.Row);
                    this.OnPropertyChanged(() => this.BorderRow);
                }

                // Raised again outside the check, so the notifications fire even when the value is
                // unchanged.
                this.OnPropertyChanged("BorderRow");
                this.OnPropertyChanged("Row");
            }
        }

        /// <summary>
        /// 列号，从1开始
        /// </summary>
        public int Column
        {
            get
            {
                return this.Model.Column;
            }

            set
            {
                if (this.Model.Column != value)
                {
                    this.Model.Column = value;
                    this.OnPropertyChanged(() => this.Column);
                    this.OnPropertyChanged(() => this.BorderColumn);
                }

                // Raised outside the check as well, so an unchanged column still refreshes
                // bindings.
                this.OnPropertyChanged("BorderColumn");
                this.OnPropertyChanged("Column");
            }
        }

        /// <summary>
        /// 当前单元格能否进行反白设置操作。
        /// </summary>
        /// <returns>当前单元格能反白返回true，否则返回false</returns>
        public override bool CanAntiWhite()
        {
            return false;
        }

        /// <summary>
        /// 行跨度，从1开始。如该属性值为5，则该单元格垂直方向占用时从当前行开始的5行。
        /// </summary>
        public int RowSpan
        {
            get
            {
                // A model span below 1 is reported as 1, so a cell always covers at least its own
                // row.
                if (this.Model.RowSpan < 1)
                {
                    return 1;
                }
                else
                {
                    return this.Model.RowSpan;
                }
            }

            set
            {
                if (this.Model.RowSpan != value)
                {
                    this.Model.RowSpan = value;
                    this.OnPropertyChanged(() => this.RowSpan);
                    this.OnPropertyChanged(() => this.BorderRow);
                }

                // BorderRow depends on RowSpan, so it is announced together with it.
                this.OnPropertyChanged("BorderRow");
                this.OnPropertyChanged("RowSpan");
            }
        }

        /// <summary>
        /// 列跨度，从1开始。如该属性值为5，则该单元格水平方向占用时从当前列开始的5列。
        /// </summary>
        public int ColumnSpan
        {
            get
            {
                if (this.Model.ColumnSpan < 1)
                {
                    // A model span below 1 is reported as 1, so a cell always covers at least its
                    // own column.
                    return 1;
                }
                else
                {
                    return this.Model.ColumnSpan;
                }
            }

            set
            {
                if (this.Model.ColumnSpan != value)
                {
                    this.Model.ColumnSpan = value;
                    this.OnPropertyChanged(() => this.ColumnSpan);
                    this.OnPropertyChanged(() => this.BorderColumn);
                }

                this.OnPropertyChanged("BorderColumn");
                this.OnPropertyChanged("ColumnSpan");
            }
        }

        /// <summary>
        /// 当前单元格最底部所在的行索引
        /// </summary>
        public int BorderRow
        {
            get
            {
                int row = this.Row;
                // Row 3 with RowSpan 2 gives 3 + 1 = 4; a single-row cell ends on its own row.
                int rowSpan = this.RowSpan - 1;
                if (rowSpan < 0)
                {
                    rowSpan = 0;
                }

                return row + rowSpan;
            }
        }

        /// <summary>
        /// 当前单元格最右侧的列索引
        /// </summary>
        public int BorderColumn
        {
            get
            {
                int col = this.Column;
                // Column 2 with ColumnSpan 3 gives 2 + 2 = 4.
                int colSpan = this.ColumnSpan - 1;
                if (colSpan < 0)
                {
                    colSpan = 0;
                }

                return col + colSpan;
            }
        }
        #endregion

        #region 选择
        /// <summary>
        /// 选择单元格。<para>该方法默认先判断Control单元，以为着多选。</para>
        /// <para>如果未按下Control键，则先清除所有选择的单元格，在选择当前单元格</para>
        /// </summary>
        public void Select()
        {
            // 判断是否按下Control键
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                // 清空所有选择的单元格
                foreach (TableCellViewModel cell in this.Parent.SelectedCells.ToList())
                {
                    // Deselects from a ToList copy, so the selection list is not enumerated while
                    // cells change state.
                    cell.IsSelected = false;
                }

                this.Parent.SelectedCells.Clear();
                // 设置当前为选择状态
                this.IsSelected = true;
            }
            else
            {
                // With Control held, the cell toggles and the other selected cells stay as they
                // are.
                this.IsSelected = !this.IsSelected;
            }

            // Editing follows selection, so a cell deselected by a Control-click also leaves
            // editing.
            this.IsEditing = this.IsSelected;
        }

        /// <summary>
        /// 选择多个单元格，用于实现鼠标点下拖动以选中多个单元格的功能
        /// </summary>
        public void MutilSelect()
        {
            // Only sets this cell as selected; unlike Select, it neither clears other cells nor
            // changes IsEditing.
            this.IsSelected = true;
        }
        #endregion

        /// <summary>
        /// 获取当前的属性值
        /// </summary>
        /// <returns>当前的属性值组成的字典</returns>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                // Returns null while no model is assigned, since the layout values below read from
                // it.
                return null;
            }

            Dictionary<string, object> values = base.GetCurrentValues();

            values["Row"] = this.Row;
            values["Column"] = this.Column;
            // Spans are stored as read through the properties, so a model span of 0 is recorded as
            // 1.
            values["RowSpan"] = this.RowSpan;
            values["ColumnSpan"] = this.ColumnSpan;
            return values;
        }

        /// <summary>
        /// Update cell size.
        /// </summary>
        public virtual void UpdateSize()
        {
            if (this.Parent == null)
            {
                return;
            }

            // The table size, less one border per gap including both outer edges, is shared
            // evenly: width 100, border 1 and 3 columns give (100 - 4) / 3 = 32. A cell spanning 2
            // columns then gets 32 * 2 + 1 inner border - 2 padding = 63.
            double cellWidth = (this.Parent.Width - (this.Parent.BorderThickness * (this.Parent.Columns.Count + 1))) / this.Parent.Columns.Count;
            double cellHeight = (this.Parent.Height - (this.Parent.BorderThickness * (this.Parent.Rows.Count + 1))) / this.Parent.Rows.Count;

            // Set Width and Height
            this.Width = System.Math.Max(0, cellWidth * System.Math.Max(1, this.ColumnSpan) + (System.Math.Max(0, this.ColumnSpan - 1) * this.Parent.BorderThickness) - this.Padding.Left - this.Padding.Right);
            // Height follows the same rule with rows, RowSpan and the top and bottom padding;
            // Max(0, ...) keeps both sizes from going negative.
            this.Height = System.Math.Max(0, cellHeight * System.Math.Max(1, this.RowSpan) + (System.Math.Max(0, this.RowSpan - 1) * this.Parent.BorderThickness) - this.Padding.Top - this.Padding.Bottom);
        }
    }
}
