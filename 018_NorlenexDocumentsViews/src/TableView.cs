/*
 * Lays out a table as a WPF Grid whose row definitions, column definitions and cell views are
 * built from three bound collections, Rows, Columns and Cells. After the first build, they are
 * patched item by item as those collections raise CollectionChanged. Each cell item gets a
 * TableCellView plus a horizontal and a vertical GridSplitter as direct grid children, tracked in
 * the _cells map that hit testing, editing and splitter visibility all read. A left press starts a
 * rubber-band selection drawn as an orange rectangle on a topmost canvas; mouse moves reselect
 * cells live and mouse up runs one more pass. A press elsewhere in the window ends editing, and
 * the view model's EditBegin event puts the cell under the pointer into edit mode, while Loaded,
 * Unloaded, DataContextChanged and the property callbacks remove a handler before adding it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Xaml;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Shapes;
using Norlenex.Documents.ViewModels.Tables;
using Norlenex.Documents.ViewModels;
using System.Windows.Media;
using System.Windows.Input;
using WPF.Converters;
using System.Windows.Controls.Primitives;
using Utils;
using System.Windows.Data;

namespace Norlenex.Documents.Views
{
    public class TableView : Grid
    {
        public TableView()
        {
            // Must run before the canvas is built, because the canvas adds _rectSelectBorder as
            // its child and the field is null until this call creates it.
            InitializeRectSelectBorder();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(TableView_DataContextChanged);

            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TableView_PreviewMouseLeftButtonDown);

            var canvas = new Canvas();

            canvas.Children.Add(_rectSelectBorder);
            // The canvas carries no Grid.Row or Grid.Column, so it sits in the first cell, whose
            // top-left corner is the grid's own origin; Canvas.Left and Top taken from positions
            // relative to this grid therefore line up. A Canvas does not clip by default, so the
            // rectangle can reach past that first cell. The top z-index keeps it drawn above the
            // cell views.
            Panel.SetZIndex(canvas, int.MaxValue);
            this.Children.Add(canvas);

            this.Loaded += TableView_Loaded;
            this.Unloaded += TableView_Unloaded;
        }

        private void InitializeRectSelectBorder()
        {
            _rectSelectBorder = new Rectangle();
            _rectSelectBorder.Visibility = Visibility.Hidden;
            _rectSelectBorder.StrokeThickness = 1;
            _rectSelectBorder.Stroke = Brushes.Orange;
            // The rectangle inherits the table's DataContext through the canvas, so this path
            // resolves against the view model. The binding becomes the local value of
            // StrokeThickness and replaces the fixed 1 set above.
            var binding = new Binding("OwnerDocument.ActualScale");
            binding.Converter = new ReverseDoubleConverter();
            _rectSelectBorder.SetBinding(Rectangle.StrokeThicknessProperty, binding);
        }

        /// <summary>
        /// The window that Loaded attached the press handler to, so Unloaded detaches from that
        /// same window; GetWindow is only the fallback when Loaded found none.
        /// </summary>
        private Window _window;

        /// <summary>
        /// Undoes every subscription Loaded makes, so a table taken out of the tree stops reacting
        /// to window presses, EditBegin and collection changes. The handlers this element attaches
        /// to its own events in the constructor stay in place.
        /// </summary>
        void TableView_Unloaded(object sender, RoutedEventArgs e)
        {
            var window = _window ?? Window.GetWindow(this);
            _window = null;
            if (window != null)
            {
                window.PreviewMouseLeftButtonDown -= Window_MouseLeftButtonDown;
            }

            var viewModel = (DataContext as TableViewModel);
            if (viewModel != null)
            {
                viewModel.EditBegin -= Vm_EditBegin;
            }

            if (Cells != null)
            {
                Cells.CollectionChanged -= Cells_CollectionChanged;
            }

            if (Rows != null)
            {
                Rows.CollectionChanged -= Rows_CollectionChanged;
            }

            if (Columns != null)
            {
                Columns.CollectionChanged -= Columns_CollectionChanged;
            }
        }

        /// <summary>
        /// Loaded can fire more than once, and the DataContext and property callbacks also
        /// subscribe, so each handler is removed before it is added to keep a single subscription.
        /// </summary>
        void TableView_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.PreviewMouseLeftButtonDown -= Window_MouseLeftButtonDown;
                window.PreviewMouseLeftButtonDown += Window_MouseLeftButtonDown;
                _window = window;
            }

            var viewModel = (DataContext as TableViewModel);
            if (viewModel != null)
            {
                viewModel.EditBegin -= Vm_EditBegin;
                viewModel.EditBegin += Vm_EditBegin;
            }

            if (Cells != null)
            {
                Cells.CollectionChanged -= Cells_CollectionChanged;
                Cells.CollectionChanged += Cells_CollectionChanged;
            }

            if (Rows != null)
            {
                Rows.CollectionChanged -= Rows_CollectionChanged;
                Rows.CollectionChanged += Rows_CollectionChanged;
            }

            if (Columns != null)
            {
                Columns.CollectionChanged -= Columns_CollectionChanged;
                Columns.CollectionChanged += Columns_CollectionChanged;
            }
        }

        /// <summary>
        /// Runs for every left press in the window, before the table sees it. Only a point outside
        /// the table's own 0,0 to ActualWidth,ActualHeight box ends editing. For a 200 by 100
        /// table, a press at (-5, 40) ends editing and one at (150, 40) does not. Cells stay
        /// selected.
        /// </summary>
        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition(this);
            var rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight);

            if (!rect.Contains(point))
            {
                var viewModel = DataContext as TableViewModel;
                if (viewModel == null)
                {
                    return;
                }

                // Copying SelectedCells keeps the loop valid even if setting IsEditing changes
                // that collection.
                var selectedCells = viewModel.SelectedCells.ToList();

                foreach (var cell in selectedCells)
                {
                    cell.IsEditing = false;
                }
            }
        }

        #region GridSplitter


        /// <summary>
        /// Checks the press source itself, then asks VisualUtil.FindVisualParent for an enclosing
        /// GridSplitter. A press on an element inside a splitter's visual tree therefore counts as
        /// a splitter press too.
        /// </summary>
        private static bool IsGridSplitterClick(DependencyObject source)
        {
            if (source is GridSplitter)
            {
                return true;
            }

            var gridSpliter = VisualUtil.FindVisualParent<GridSplitter>(source);
            return gridSpliter != null;
        }

        private void ClearCellSelection()
        {
            var vm = DataContext as TableViewModel;
            if (vm == null)
            {
                return;
            }

            // Iterates a copy, so the loop stays valid if clearing IsSelected removes a cell from
            // SelectedCells.
            foreach (var cell in vm.SelectedCells.ToList())
            {
                cell.IsSelected = false;
            }
        }
        #endregion

        #region selectRect

        private Rectangle _rectSelectBorder;
        /// <summary>
        /// Press position in this grid's coordinates; it is one fixed corner of the selection
        /// rectangle for the whole drag.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// A drag must span more than these 3 units in at least one direction to count as a
        /// rectangle selection; anything smaller is treated as a plain click.
        /// </summary>
        private const double MinElementWidth = 3;
        private const double MinElementHeight = 3;

        private void TableView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on a splitter, or on anything inside one, starts a resize, not a rectangle
            // selection. The selection is cleared and the drag does not begin; the press goes on
            // to the splitter.
            if (IsGridSplitterClick(e.OriginalSource as DependencyObject))
            {
                ClearCellSelection();


                return;
            }

            // With no view model the drag still starts; only an explicit CanMultiplySelect of
            // false stops it.
            var vm = DataContext as TableViewModel;
            if (vm != null && !vm.CanMultiplySelect)
            {
                return;
            }

            // The rectangle is reset to its minimum size at the press point but stays hidden until
            // a mouse move grows it past that size. The press is not marked handled, so cells
            // still receive it.
            _startPoint = e.GetPosition(this);
            _rectSelectBorder.SetCurrentValue(Rectangle.WidthProperty, MinElementWidth);
            _rectSelectBorder.SetCurrentValue(Rectangle.HeightProperty, MinElementHeight);
            _rectSelectBorder.SetCurrentValue(Canvas.LeftProperty, _startPoint.X);
            _rectSelectBorder.SetCurrentValue(Canvas.TopProperty, _startPoint.Y);

            // Move and up tracking exist only for the length of one drag; OnMouseUp removes both,
            // and removing first stops repeated presses from stacking handlers.
            this.PreviewMouseMove -= DrawCanvas_MouseMove;
            this.PreviewMouseMove += DrawCanvas_MouseMove;
            this.PreviewMouseUp -= DrawCanvas_MouseUp;
            this.PreviewMouseUp += DrawCanvas_MouseUp;
        }

        /// <summary>
        /// PreviewMouseUp fires for any button, so releasing any button ends the drag.
        /// </summary>
        private void DrawCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OnMouseUp();
        }

        /// <summary>
        /// Ends the drag and runs the final selection pass. The size test uses the values the last
        /// mouse move left on the rectangle.
        /// </summary>
        private void OnMouseUp()
        {
            this.PreviewMouseMove -= DrawCanvas_MouseMove;
            this.PreviewMouseUp -= DrawCanvas_MouseUp;

            _rectSelectBorder.Visibility = Visibility.Hidden;

            // Both sides still at their minimum means the pointer never moved far enough. A drag
            // from (10,10) to (60,11) leaves a 50 by 3 rectangle, which passes because its width
            // is above 3.
            if (_rectSelectBorder.Height <= MinElementHeight && _rectSelectBorder.Width <= MinElementWidth)
            {
                return;
            }

            // The lambda reads the rectangle's position and size when it runs, not when it is
            // queued. Unlike the move handler, this pass only adds intersecting cells through
            // MutilSelect and never clears the others.
            Utils.UIAction.DelayRun(() =>
            {
                var rect = new Rect(Canvas.GetLeft(_rectSelectBorder), Canvas.GetTop(_rectSelectBorder), _rectSelectBorder.Width, _rectSelectBorder.Height);
                foreach (var item in _cells)
                {
                    var cellView = item.Value;

                    // Builds the cell's box in table coordinates from its translated top-left and
                    // bottom-right corners. IntersectsWith also counts boxes whose edges only
                    // touch.
                    var controlRect = new Rect(cellView.TranslatePoint(new Point(), this), cellView.TranslatePoint(new Point(cellView.ActualWidth, cellView.ActualHeight), this));
                    if (controlRect.IntersectsWith(rect))
                    {
                        (item.Key as TableCellViewModel).MutilSelect();
                    }
                }
            }, 100);
        }

        private void DrawCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Covers a release that never produced a PreviewMouseUp here: the first move without
            // the left button down ends the drag exactly as a mouse up would.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                OnMouseUp();
                return;
            }

            var point = e.GetPosition(this);
            // The start point, the current point and the two mixed corners; their minimum and
            // maximum give the same box whichever way the drag runs. From (50,40) to (20,70) this
            // gives left 20, top 40 and a 30 by 30 size.
            var points = new List<Point>() { _startPoint, point, new Point(point.X, _startPoint.Y), new Point(_startPoint.X, point.Y) };

            var left = points.Min(p => p.X);
            var top = points.Min(p => p.Y);
            var right = points.Max(p => p.X);
            var bottom = points.Max(p => p.Y);

            var width = right - left;
            var height = bottom - top;

            // Still within 3 units in both directions: the rectangle stays hidden and the
            // selection is left as it was.
            if (width < MinElementWidth && height < MinElementHeight)
            {
                _rectSelectBorder.Visibility = Visibility.Hidden;
                return;
            }

            _rectSelectBorder.Visibility = Visibility.Visible;
            // Only a thin side is raised to the minimum, so a purely horizontal or vertical drag
            // still has area to hit cells with.
            if (width < MinElementWidth)
            {
                width = MinElementWidth;
            }
            if (height < MinElementHeight)
            {
                height = MinElementHeight;
            }
            _rectSelectBorder.SetCurrentValue(Rectangle.WidthProperty, width);
            _rectSelectBorder.SetCurrentValue(Rectangle.HeightProperty, height);
            _rectSelectBorder.SetCurrentValue(Canvas.LeftProperty, left);
            _rectSelectBorder.SetCurrentValue(Canvas.TopProperty, top);

            var rect = new Rect(Canvas.GetLeft(_rectSelectBorder), Canvas.GetTop(_rectSelectBorder), _rectSelectBorder.Width, _rectSelectBorder.Height);
            // Selection follows the rectangle live. Cells it touches are added through
            // MutilSelect, and every other cell is deselected, so shrinking the rectangle drops
            // cells again.
            foreach (var item in _cells)
            {
                var cellView = item.Value;

                var controlRect = new Rect(cellView.TranslatePoint(new Point(), this), cellView.TranslatePoint(new Point(cellView.ActualWidth, cellView.ActualHeight), this));
                if (controlRect.IntersectsWith(rect))
                {
                    (item.Key as TableCellViewModel).MutilSelect();
                }
                else
                {
                    (item.Key as TableCellViewModel).IsSelected = false;
                }
            }
        }
        #endregion


        /// <summary>
        /// Moves the EditBegin subscription from the old view model to the new one, so only the
        /// current view model can start editing in this table.
        /// </summary>
        private void TableView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            HideLastGridSpliter();

            var oldViewModel = e.OldValue as TableViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.EditBegin -= Vm_EditBegin;
            }

            var viewModel = (DataContext as TableViewModel);
            if (viewModel != null)
            {
                viewModel.EditBegin -= Vm_EditBegin;
                viewModel.EditBegin += Vm_EditBegin;
            }
        }

        /// <summary>
        /// Finds the cell under the pointer that raised EditBegin by measuring the point against
        /// each cell's own bounds, inclusive at the edges. A point of (30, 5) lies inside an 80 by
        /// 20 cell. The first match in _cells order wins, and the loop stops there.
        /// </summary>
        private void Vm_EditBegin(object sender, MouseButtonEventArgs e)
        {
            foreach (var cell in _cells.Values)
            {
                var p = e.GetPosition(cell);
                if (p.X >= 0 && p.Y >= 0 && p.X <= cell.ActualWidth && p.Y <= cell.ActualHeight)
                {
                    var cellViewModel = cell.DataContext as TableCellViewModel;

                    // Selecting, entering edit mode and focusing the cell are handed to
                    // UIAction.DelayRun together with 100, rather than done inside the event.
                    UIAction.DelayRun(() =>
                    {
                        cellViewModel.IsSelected = true;
                        cellViewModel.IsEditing = true;

                        cell.Focus();
                    }, 100);
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds all cell views from the new collection first, then moves the change handler
        /// from the old collection to the new one. The remove-then-add avoids a second subscription
        /// next to the one Loaded makes.
        /// </summary>
        private static void OnCellsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var me = sender as TableView;

            var oldValue = args.OldValue as INotifyCollectionChanged;
            var newValue = args.NewValue as INotifyCollectionChanged;
            me.InitialzeCells();

            if (oldValue != null)
            {
                oldValue.CollectionChanged -= me.Cells_CollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged -= me.Cells_CollectionChanged;
                newValue.CollectionChanged += me.Cells_CollectionChanged;
            }
        }

        /// <summary>
        /// Typed as INotifyCollectionChanged but also enumerated as IEnumerable during a rebuild; a
        /// value that is not enumerable produces no cells.
        /// </summary>
        public static DependencyProperty CellsProperty = DependencyProperty.Register(
            "Cells",
            typeof(INotifyCollectionChanged),
            typeof(TableView),
            new PropertyMetadata(null, OnCellsPropertyChanged));
        public INotifyCollectionChanged Cells
        {
            get
            {
                return (INotifyCollectionChanged)GetValue(CellsProperty);
            }
            set
            {
                // SetCurrentValue changes the value without replacing a binding already set on the
                // property.
                SetCurrentValue(CellsProperty, value);
            }
        }

        /// <summary>
        /// Reset rebuilds everything. Other actions remove the views of OldItems and then add views
        /// for NewItems, so a Replace or Move drops the old view and creates a fresh one. The view
        /// for a removed item is looked up by the item itself as the key.
        /// </summary>
        private void Cells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var action = e.Action;
            if (action == NotifyCollectionChangedAction.Reset)
            {
                InitialzeCells();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var cellView = _cells[item];
                    if (cellView != null)
                    {
                        RemoveCell(item, cellView);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    AddCell(item);
                }
            }
            HideLastGridSpliter();
        }

        /// <summary>
        /// Maps each cell item to its view. Keys use the dictionary's default equality for the item
        /// objects, and every cell lookup in this class goes through this map.
        /// </summary>
        private Dictionary<Object, TableCellView> _cells = new Dictionary<Object, TableCellView>();
        private static void OnRowsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var me = sender as TableView;

            var oldValue = args.OldValue as INotifyCollectionChanged;
            var newValue = args.NewValue as INotifyCollectionChanged;

            // Rebuilds the row definitions first, then moves the change handler from the old
            // collection to the new one.
            me.InitialzeRows();
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= me.Rows_CollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged -= me.Rows_CollectionChanged;
                newValue.CollectionChanged += me.Rows_CollectionChanged;
            }
        }

        private void InitialzeCells()
        {
            // Iterates a copy of the keys because RemoveCell deletes from _cells. Every old view
            // and its splitters leave Children before the new set is added, so nothing accumulates
            // across rebuilds.
            foreach (var key in _cells.Keys.ToList())
            {
                RemoveCell(key, _cells[key]);
            }

            _cells.Clear();

            var collection = Cells as System.Collections.IEnumerable;

            if (collection != null)
            {
                foreach (var item in collection)
                {
                    AddCell(item);
                }
            }

            // Cells may be set before Rows or Columns. Each of the three rebuilds re-runs this
            // check, so splitter visibility ends up right whatever order the properties arrive in.
            HideLastGridSpliter();
        }

        /// <summary>
        /// The splitters are separate children of this grid rather than part of the cell view, so
        /// each must be removed on its own.
        /// </summary>
        private void RemoveCell(object item, TableCellView cellView)
        {
            _cells.Remove(item);

            this.Children.Remove(cellView);
            this.Children.Remove(cellView.HorizontalGridSplitter);
            this.Children.Remove(cellView.VerticalGridSplitter);
        }

        /// <summary>
        /// Setting DataContext on the view and both splitters makes any source-less bindings on
        /// them resolve against the cell item.
        /// </summary>
        private void AddCell(object item)
        {
            var cellView = new TableCellView();
            _cells[item] = cellView;
            cellView.DataContext = item;
            cellView.HorizontalGridSplitter.DataContext = item;
            cellView.VerticalGridSplitter.DataContext = item;

            // Z-index 1 puts the cell view above children left at the default of 0 and below the
            // selection canvas.
            Panel.SetZIndex(cellView, 1);

            this.Children.Add(cellView);
            this.Children.Add(cellView.HorizontalGridSplitter);
            this.Children.Add(cellView.VerticalGridSplitter);
        }

        public static DependencyProperty RowsProperty = DependencyProperty.Register(
            "Rows",
            typeof(INotifyCollectionChanged),
            typeof(TableView),
            new PropertyMetadata(null, OnRowsPropertyChanged));
        public INotifyCollectionChanged Rows
        {
            get
            {
                return (INotifyCollectionChanged)GetValue(RowsProperty);
            }
            set
            {
                SetCurrentValue(RowsProperty, value);
            }
        }

        private void InitialzeRows()
        {
            // Clearing the definitions before re-adding them keeps exactly one RowDefinition per
            // item in Rows.
            RowDefinitions.Clear();
            var collection = Rows as System.Collections.IEnumerable;

            if (collection != null)
            {
                foreach (var item in collection)
                {
                    AddRow(item);
                }
            }

            HideLastGridSpliter();
        }

        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                InitialzeRows();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    // A definition is found by comparing its DataContext with the removed item as
                    // object references.
                    var row = RowDefinitions.FirstOrDefault(r => r.DataContext == item);
                    if (row != null)
                    {
                        RowDefinitions.Remove(row);
                        this.Children.Remove(row.Tag as UIElement);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    AddRow(item);
                }
            }
            HideLastGridSpliter();
        }

        /// <summary>
        /// The two-way binding to the item's Height means a height the grid sets on this row, for
        /// example through a GridSplitter drag, is written back to the item. Height must hold a
        /// value the binding can use as a GridLength.
        /// </summary>
        private void AddRow(object item)
        {
            var row = new RowDefinition();
            row.DataContext = item;

            Binding heightBinding = new Binding();
            heightBinding.Path = new PropertyPath("Height");
            heightBinding.Mode = BindingMode.TwoWay;
            row.SetBinding(RowDefinition.HeightProperty, heightBinding);
            RowDefinitions.Add(row);
        }

        public static DependencyProperty ColumnsProperty = DependencyProperty.Register(
            "Columns",
            typeof(INotifyCollectionChanged),
            typeof(TableView),
            new PropertyMetadata(null, OnColumnsPropertyChanged));
        private static void OnColumnsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var me = sender as TableView;

            var oldValue = args.OldValue as INotifyCollectionChanged;
            var newValue = args.NewValue as INotifyCollectionChanged;
            // Same order as for rows: rebuild the column definitions, then move the change handler
            // to the new collection.
            me.InitialzeColumns();
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= me.Columns_CollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged -= me.Columns_CollectionChanged;
                newValue.CollectionChanged += me.Columns_CollectionChanged;
            }
        }
        public INotifyCollectionChanged Columns
        {
            get
            {
                return (INotifyCollectionChanged)GetValue(ColumnsProperty);
            }
            set
            {
                SetCurrentValue(ColumnsProperty, value);
            }
        }
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                InitialzeColumns();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    // Matched by reference on DataContext, as with rows.
                    var column = ColumnDefinitions.FirstOrDefault(r => r.DataContext == item);
                    if (column != null)
                    {
                        ColumnDefinitions.Remove(column);
                        this.Children.Remove(column.Tag as UIElement);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    AddColumn(item);
                }
            }

            HideLastGridSpliter();
        }

        /// <summary>
        /// Hides a cell's splitter when the cell reaches the table's last row or column, where
        /// there is no neighbour to resize against. With 4 rows, a cell at row 2 with span 2 gives
        /// 2 + 2 = 4, so its horizontal splitter is hidden, while row 1 with span 1 gives 2 and
        /// keeps it visible. A span of 0 or less counts as 1. Rows and Columns must also implement
        /// IList for their counts. When either collection is null, that splitter's visibility is
        /// left as it was.
        /// </summary>
        private void HideLastGridSpliter()
        {
            foreach (var key in _cells.Keys)
            {
                var cellViewModel = key as TableCellViewModel;
                var view = _cells[key];
                if (view != null)
                {
                    int row, rowSpan;

                    if (Rows != null)
                    {
                        row = cellViewModel.Row;
                        rowSpan = cellViewModel.RowSpan; if (rowSpan <= 0) { rowSpan = 1; }
                        if (row + rowSpan >= (Rows as IList).Count)
                        {
                            view.HorizontalGridSplitter.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            view.HorizontalGridSplitter.Visibility = Visibility.Visible;
                        }
                    }


                    if (Columns != null)
                    {
                        int column, columnSpan;
                        column = cellViewModel.Column;
                        columnSpan = cellViewModel.ColumnSpan; if (columnSpan <= 0) { columnSpan = 1; }
                        if (column + columnSpan >= (Columns as IList).Count)
                        {
                            view.VerticalGridSplitter.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            view.VerticalGridSplitter.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the row rebuild: one ColumnDefinition per item in Columns, followed by a
        /// splitter visibility check.
        /// </summary>
        private void InitialzeColumns()
        {
            ColumnDefinitions.Clear();
            var collection = Columns as System.Collections.IEnumerable;

            if (collection != null)
            {
                foreach (var item in collection)
                {
                    AddColumn(item);
                }
            }
            HideLastGridSpliter();
        }

        /// <summary>
        /// Binds the column's Width two-way to the item's Width, so widths the grid sets on the
        /// column are written back to the item.
        /// </summary>
        private void AddColumn(object item)
        {
            var column = new ColumnDefinition();
            column.DataContext = item;

            Binding heightBinding = new Binding();
            heightBinding.Path = new PropertyPath("Width");
            heightBinding.Mode = BindingMode.TwoWay;
            column.SetBinding(ColumnDefinition.WidthProperty, heightBinding);
            ColumnDefinitions.Add(column);
        }
    }
}
