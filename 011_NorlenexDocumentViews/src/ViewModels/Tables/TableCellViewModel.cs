/*
 * Presents one table cell to the view. It wraps a TableCell model and keeps the cell's grid
 * position and spans in step with derived border indices. It turns pointer clicks into selection
 * and editing changes across the parent table's selected cells. The cell does not own its size:
 * UpdateSize runs the whole table through the layout engine, finds this cell's rectangle and
 * writes the padded content size back to the model. The cell's text comes from the model, or from
 * an auto-increase data binding evaluated for the document's current page.
 */
using Avalonia;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Operations;
using norlenex.Util.TableLayout;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Norlenex.Document.Views.ViewModels.Tables
{
    public class TableCellViewModel : TextElementViewModel
    {
        /// <summary>
        /// The base constructor runs before Model is assigned here, so Model is null during it. The
        /// data binding is built only after Model is set, and the snapshot is taken last.
        /// </summary>
        public TableCellViewModel(TableCell tableCell, TableViewModel parent)
            : base(tableCell, parent.OwnerDocument)
        {
            this.Model = tableCell;
            Parent = parent;
            
            if (tableCell.DataBinding != null)
            {
                this.DataBinding = DataBindingFactory.GetViewModel(tableCell.DataBinding, this);
            }
            SaveCurrentValues();
        }

        /// <summary>
        /// UpdateSize reads these sides when it computes the content width and height from the
        /// cell's layout rectangle.
        /// </summary>
        public virtual Thickness Padding => new Thickness(1);

        public virtual Thickness Margin => new Thickness(0.5);

        /// <summary>
        /// The cell's content box is set by the table layout, so restoring it recomputes the size
        /// from that layout rather than from a stored box.
        /// </summary>
        protected override bool ContentBoxOwnedByParentLayout => true;

        protected override void RestoreContentBoxFromParentLayout()
        {
            UpdateSize();
        }

        public TableViewModel Parent { get; private set; }

        public new TableCell Model { get; private set; }

        /// <summary>
        /// Changing Row also moves BorderRow, so both notifications are raised. An unchanged value
        /// raises nothing.
        /// </summary>
        public int Row
        {
            get => Model.Row; set
            {
                if (Model.Row != value)
                {
                    Model.Row = value;
                    OnPropertyChanged(nameof(Row));
                    OnPropertyChanged(nameof(BorderRow));
                }
            }
        }

        /// <summary>
        /// With an auto-increase binding, the shown text is the binding's value for the document's
        /// current page, and a null value shows as an empty string. Otherwise the model's text is
        /// used.
        /// </summary>
        public override string Text
        {
            get
            {
                if(DataBinding is AutoIncreaseDataBindingViewModel auto)
                {
                    object? value = auto.GetValue(OwnerDocument.ActualPageIndex);
                    return (value?.ToString()) ?? "";
                }
                return Model != null ? Model.Text : "";
            }
            // The Text and InputText notifications fire even when the value is unchanged. Auto
            // width and height run only on an actual change, and only when the layout helper
            // allows auto-sizing for this fill and clone state.
            set
            {
                if (Model.Text != value)
                {
                    Model.Text = value;
                    OnTextChanged();
                    if (norlenex.Util.TextEditBoxLayout.ShouldAutoSizeToText(IsFill, IsSharedPrintOrPreviewClone))
                    {
                        AutoWidth();
                        AutoHeight();
                    }
                }
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(InputText));
            }
        }

        public int Column
        {
            get => Model.Column; set
            {
                if (Model.Column != value)
                {
                    Model.Column = value;
                    OnPropertyChanged(nameof(Column));
                    OnPropertyChanged(nameof(BorderColumn));
                }
            }
        }

        public override bool CanAntiWhite()
        {
            return false;
        }

        /// <summary>
        /// Model values below 1, such as 0, read as 1. The setter stores the raw value and notifies
        /// BorderRow, because the last covered row moves with the span.
        /// </summary>
        public int RowSpan
        {
            get
            {
                if (Model.RowSpan < 1) return 1;
                return Model.RowSpan;
            }
            set
            {
                if (Model.RowSpan != value)
                {
                    Model.RowSpan = value;
                    OnPropertyChanged(nameof(RowSpan));
                    OnPropertyChanged(nameof(BorderRow));
                }
            }
        }

        public int ColumnSpan
        {
            get
            {
                if (Model.ColumnSpan < 1) return 1;
                return Model.ColumnSpan;
            }
            set
            {
                if (Model.ColumnSpan != value)
                {
                    Model.ColumnSpan = value;
                    OnPropertyChanged(nameof(ColumnSpan));
                    OnPropertyChanged(nameof(BorderColumn));
                }
            }
        }

        /// <summary>
        /// Gives the index of the last row the cell covers. For example, Row 2 with RowSpan 3 gives
        /// 2 + 2 = 4.
        /// </summary>
        public int BorderRow
        {
            get
            {
                int i = Row; int span = RowSpan - 1; if (span < 0) span = 0;
                return i + span;
            }
        }

        /// <summary>
        /// Works the same way for columns. For example, Column 0 with ColumnSpan 1 gives 0.
        /// </summary>
        public int BorderColumn
        {
            get
            {
                int i = Column; int span = ColumnSpan - 1; if (span < 0) span = 0;
                return i + span;
            }
        }
        bool isCtrlPressed = false;
        /// <summary>
        /// Each read of this property creates a new RelayCommand instance.
        /// </summary>
        public ICommand CheckCtrlCommand => new RelayCommand<object>(CheckCtrl);

        public ICommand SelectCommand => new RelayCommand<object>(Select);

        void CheckCtrl(object obj)
        {
            isCtrlPressed = true;
        }

        /// <summary>
        /// Ignores any argument that is not a pointer-press event. Ctrl, a double click (ClickCount
        /// of 2 or more) and the current selection count together decide the action.
        /// </summary>
        public void Select(object sender)
        {
            if (sender is not PointerPressedEventArgs e)
            {
                return;
            }

            bool shouldMultiSelect = e.KeyModifiers.HasFlag(KeyModifiers.Control);
            int selectedCellsCount = Parent.SelectedCells.Count;
            ApplyPointerAction(TablePointerInteraction.ResolveClick(shouldMultiSelect, e.ClickCount >= 2, selectedCellsCount));
        }

        /// <summary>
        /// SelectAndStartEdit makes this the only selected and editing cell. StartEdit keeps the
        /// other selections but stops their editing. ToggleSelect flips this cell's selection and
        /// keeps its editing state equal to it. Any other action changes nothing.
        /// </summary>
        public void ApplyPointerAction(TablePointerAction action)
        {
            switch (action)
            {
                case TablePointerAction.SelectAndStartEdit:
                    ClearOtherCellSelection();
                    IsSelected = true;
                    IsEditing = true;
                    break;
                case TablePointerAction.StartEdit:
                    ClearOtherCellEditing();
                    IsSelected = true;
                    IsEditing = true;
                    break;
                case TablePointerAction.ToggleSelect:
                    IsSelected = !IsSelected;
                    IsEditing = IsSelected;
                    break;
            }
        }

        private void ClearOtherCellSelection()
        {
            // Iterates a copy, so the loop is unaffected if clearing a cell's selection changes
            // SelectedCells.
            foreach (TableCellViewModel cell in Parent.SelectedCells.ToList())
            {
                if (cell != this)
                {
                    cell.IsSelected = false;
                    cell.IsEditing = false;
                }
            }
        }

        private void ClearOtherCellEditing()
        {
            foreach (TableCellViewModel cell in Parent.SelectedCells.ToList())
            {
                if (cell != this)
                {
                    cell.IsEditing = false;
                }
            }
        }

        /// <summary>
        /// Adds this cell to the selection without touching editing or any other cell.
        /// </summary>
        public void MutilSelect()
        {
            IsSelected = true;
        }

        /// <summary>
        /// Returns null while Model is unset. Otherwise it extends the base snapshot with the grid
        /// position and the spans, clamped to at least 1.
        /// </summary>
        public override Dictionary<string, object>? GetCurrentValues()
        {
            if (Model == null) return null;
            Dictionary<string, object> map = base.GetCurrentValues();

            map[nameof(Row)] = Row;
            map[nameof(Column)] = Column;
            map[nameof(RowSpan)] = RowSpan;
            map[nameof(ColumnSpan)] = ColumnSpan;
            return map;
        }

        /// <summary>
        /// Lays out the whole table and looks up this cell by reference, because the adapter keys
        /// each layout cell by its view model. A cell missing from the results keeps its size.
        /// </summary>
        public virtual void UpdateSize()
        {
            if (Parent == null) return;
            // Layout works in scaled units. A missing document gives a scale of 1, and a zero or
            // negative scale is replaced by 1 so the divisions below stay valid.
            double scale = this.OwnerDocument?.LayoutScale ?? 1.0;
            if (scale <= 0) scale = 1.0;
            var results = TableLayoutEngine.Compute(TableLayoutAdapter.CreateInput(Parent));
            var rect = results.CellRects.FirstOrDefault(r => ReferenceEquals(r.Key, this));
            if (rect == null) return;
            var padding = Padding;
            // Rectangle sizes are divided back into model units. For example, a rectangle 120 wide
            // at scale 2 becomes 60 before the padding is applied.
            double contentWidth = TableCellTextLayout.GetContentLength(rect.Width / scale, padding.Left, padding.Right);
            double contentHeight = TableCellTextLayout.GetContentLength(rect.Height / scale, padding.Top, padding.Bottom);

            // The tolerance stops floating-point noise from rewriting the model and raising change
            // notifications.
            if (System.Math.Abs(Model.Width - contentWidth) > 0.0001)
            {
                Model.Width = contentWidth;
                OnPropertyChanged(nameof(Width));
            }
            if (System.Math.Abs(Model.Height - contentHeight) > 0.0001)
            {
                Model.Height = contentHeight;
                OnPropertyChanged(nameof(Height));
            }
        }
    }
}
