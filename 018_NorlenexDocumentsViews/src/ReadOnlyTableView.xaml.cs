/*
 * Draws a read-only table on a Canvas from a TableViewModel DataContext. Initialize waits until
 * Cells, Rows, Columns, the view model and a numeric BorderThickness are all present. It then
 * builds four outer border lines and, for each cell, a right line, a bottom line and a
 * ContentControl that hosts the cell view model. Render positions all of these from row heights
 * and column widths scaled by the owner document's LayoutScale, and it runs again whenever the
 * parent raises LayoutScaleChanged. Initialize is called from Loaded and from changes to the
 * collection and thickness properties, but it stops as soon as the canvas has children, so the
 * elements are built once. Unloaded detaches the scale handler and Loaded attaches it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Norlenex.Documents.ViewModels.Tables;
using Norlenex.Documents.ViewModels;
using WPF.Controls;

namespace Norlenex.Documents.Views
{
    public class ReadOnlyTableView : Canvas
    {
        #region 附加属性
        /// <summary>
        /// Rows, Cells, Columns and BorderThickness each call Initialize when they change, so the
        /// table is built when the last of them arrives, whatever order the bindings set them in.
        /// </summary>
        public static DependencyProperty RowsProperty = DependencyProperty.Register(
        "Rows",
        typeof(INotifyCollectionChanged),
        typeof(ReadOnlyTableView),
        new PropertyMetadata(null, Initialize));

        public static DependencyProperty CellsProperty = DependencyProperty.Register(
        "Cells",
        typeof(INotifyCollectionChanged),
        typeof(ReadOnlyTableView),
        new PropertyMetadata(null, Initialize));

        public static DependencyProperty ColumnsProperty = DependencyProperty.Register(
        "Columns",
        typeof(INotifyCollectionChanged),
        typeof(ReadOnlyTableView),
        new PropertyMetadata(null, Initialize));



        /// <summary>
        /// NaN is the "not yet set" marker: Initialize returns while the thickness is NaN, so no
        /// line is ever sized from NaN.
        /// </summary>
        public static DependencyProperty BorderThicknessProperty = DependencyProperty.Register(
        "BorderThickness",
        typeof(double),
        typeof(ReadOnlyTableView),
        new PropertyMetadata(double.NaN, Initialize));

        /// <summary>
        /// The brush, the two frame flags and the dash array have no change callback; SetBorder
        /// binds every line to them, so their changes reach the lines without a rebuild.
        /// </summary>
        public static DependencyProperty BorderBrushProperty = DependencyProperty.Register(
        "BorderBrush",
        typeof(Brush),
        typeof(ReadOnlyTableView),
        new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty ShowOuterFrameProperty = DependencyProperty.Register(
        "ShowOuterFrame",
        typeof(bool),
        typeof(ReadOnlyTableView),
        new PropertyMetadata(true));

        public static readonly DependencyProperty ShowInnerFrameProperty = DependencyProperty.Register(
        "ShowInnerFrame",
        typeof(bool),
        typeof(ReadOnlyTableView),
        new PropertyMetadata(true));

        public static readonly DependencyProperty StrokDashArrayProperty = DependencyProperty.Register(
        "StrokeDashArray",
        typeof(DoubleCollection),
        typeof(ReadOnlyTableView),
        new PropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty CellAngleProperty = DependencyProperty.Register(
        "CellAngle",
        typeof(double),
        typeof(ReadOnlyTableView),
        new PropertyMetadata(0d));

        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register(
        "Padding",
        typeof(Thickness),
        typeof(ReadOnlyTableView));

        #endregion

        /// <summary>
        /// Outer frame lines; Initialize creates them and Render sizes and places them on each
        /// pass.
        /// </summary>
        private SplitterLine _topBorder;
        private SplitterLine _rightBorder;
        private SplitterLine _bottomBorder;
        private SplitterLine _leftBorder;
        /// <summary>
        /// One entry per cell in vm.Cells order, filled once by Initialize; Render walks this list,
        /// not the Cells collection, to place elements.
        /// </summary>
        private List<CellView> _cellViews = new List<CellView>();

        public ReadOnlyTableView()
        {
            this.Loaded += ReadOnlyTableView_Loaded;
            this.Unloaded += ReadOnlyTableView_Unloaded;
        }

        void ReadOnlyTableView_Unloaded(object sender, RoutedEventArgs e)
        {
            TableViewModel vm = this.DataContext as TableViewModel;
            if(vm==null)
            {
                return;
            }

            // The handler is removed on unload so the document does not keep this view alive.
            // Loaded subscribes it again.
            vm.Parent.LayoutScaleChanged -= Parent_LayoutScaleChanged;
        }

        void ReadOnlyTableView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Initialize();

            TableViewModel vm = this.DataContext as TableViewModel;
            // The handler is subscribed only once Initialize has built children; removing it
            // before adding keeps a single subscription when Loaded fires again or after
            // Initialize already subscribed.
            if (vm != null && this.Children.Count > 0)
            {
                vm.Parent.LayoutScaleChanged -= Parent_LayoutScaleChanged;
                vm.Parent.LayoutScaleChanged += Parent_LayoutScaleChanged;
            }
        }

        #region 显示框线及边框

        /// <summary>
        /// 显示外框
        /// </summary>
        public bool ShowOuterFrame
        {
            get { return (bool)GetValue(ShowOuterFrameProperty); }
            // SetCurrentValue changes the value without removing a binding set on the property, so
            // these setters keep any XAML bindings working.
            set { SetCurrentValue(ShowOuterFrameProperty, value); }
        }

        /// <summary>
        /// 显示内部框线
        /// </summary>
        public bool ShowInnerFrame
        {
            get { return (bool)GetValue(ShowInnerFrameProperty); }
            set { SetCurrentValue(ShowInnerFrameProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetCurrentValue(PaddingProperty, value); }
        }

        public double CellAngle
        {
            get { return (double)GetValue(CellAngleProperty); }
            set { SetCurrentValue(CellAngleProperty, value); }
        }

        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokDashArrayProperty); }
            set { SetCurrentValue(StrokDashArrayProperty, value); }
        }

        public INotifyCollectionChanged Cells
        {
            get { return (INotifyCollectionChanged)GetValue(CellsProperty); }
            set { SetCurrentValue(CellsProperty, value); }
        }

        public INotifyCollectionChanged Rows
        {
            get { return (INotifyCollectionChanged)GetValue(RowsProperty); }
            set { SetCurrentValue(RowsProperty, value); }
        }

        public INotifyCollectionChanged Columns
        {
            get { return (INotifyCollectionChanged)GetValue(ColumnsProperty); }
            set { SetCurrentValue(ColumnsProperty, value); }
        }

        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetCurrentValue(BorderThicknessProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetCurrentValue(BorderBrushProperty, value); }
        }

        /// <summary>
        /// Change callback shared by several properties; it forwards to the instance Initialize,
        /// which decides whether enough is set to build.
        /// </summary>
        private static void Initialize(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as ReadOnlyTableView).Initialize();
        }


        /// <summary>
        /// Builds the child elements once and renders them; it returns early until every
        /// precondition below holds and never rebuilds an existing canvas.
        /// </summary>
        protected virtual void Initialize()
        {
            // Any exception during building or the first render is logged with an empty message
            // and swallowed, so the view stays up with whatever children were already added.
            try
            {
                // The null checks use the bound properties, while the loop below reads vm.Cells
                // and Render casts the bound properties, so both sources must describe the same
                // cells.
                if (Cells == null)
                {
                    return;
                }

                if (Rows == null)
                {
                    return;
                }

                if (Columns == null)
                {
                    return;
                }

                TableViewModel vm = this.DataContext as TableViewModel;
                if (vm == null)
                {
                    return;
                }

                // 表格控件可能会重复赋值 DataContext，
                // 从绑定安全考虑，过滤重复初始化的情况。
                if (this.Children.Count > 0)
                {
                    return;
                }

                if (double.IsNaN(BorderThickness))
                {
                    return;
                }

                // Border
                _topBorder = new SplitterLine();
                _bottomBorder = new SplitterLine();
                _leftBorder = new SplitterLine() { IsVertical = true };
                _rightBorder = new SplitterLine() { IsVertical = true };

                this.Children.Add(_topBorder);
                this.Children.Add(_bottomBorder);
                this.Children.Add(_leftBorder);
                this.Children.Add(_rightBorder);

                // Cells
                foreach (TableCellViewModel item in vm.Cells)
                {
                    TableCellViewModel cellVM = item;
                    var cellView = new CellView();
                    cellView.BottomBorder = new SplitterLine();
                    cellView.RightBorder = new SplitterLine() { IsVertical = true };
                    cellView.ContentContent = new ContentControl();
                    // The ContentControl's content is the cell view model itself, so WPF data
                    // templating chooses how the cell is shown.
                    cellView.ContentContent.Content = cellVM;
                    cellView.ViewModel = cellVM;

                    this.Children.Add(cellView.BottomBorder);
                    this.Children.Add(cellView.RightBorder);
                    this.Children.Add(cellView.ContentContent);

                    _cellViews.Add(cellView);
                }

                vm.Parent.LayoutScaleChanged -= Parent_LayoutScaleChanged;
                vm.Parent.LayoutScaleChanged += Parent_LayoutScaleChanged;

                // First layout pass; later passes come from Parent_LayoutScaleChanged.
                Render(vm);
            }
            catch (Exception err)
            {
               Utils.LogUtil.Log(err, "");
            }

        }

        /// <summary>
        /// On a scale change the existing elements are repositioned and resized; nothing is created
        /// or removed.
        /// </summary>
        private void Parent_LayoutScaleChanged(object sender, EventArgs e)
        {
            TableViewModel vm = DataContext as TableViewModel;
            if (vm == null)
            {
                return;
            }

            this.Render(vm);
        }

        /// <summary>
        /// Lays out one frame, an inner line on each interior cell edge, and each cell's content.
        /// Every border is realBorderThickness wide. Column and row shares are computed from the
        /// space left after all lines, in proportion to the model widths and heights.
        /// </summary>
        private void Render(TableViewModel vm)
        {
            double width = vm.Width * vm.OwnerDocument.LayoutScale;
            double height = vm.Height * vm.OwnerDocument.LayoutScale;

            double scale = vm.OwnerDocument.LayoutScale;

            // These casts require the bound properties to be ObservableCollections of these view
            // model types; any other type throws InvalidCastException.
            ObservableCollection<TableCellViewModel> cells = (ObservableCollection<TableCellViewModel>)Cells;
            ObservableCollection<TableColumnViewModel> columns = (ObservableCollection<TableColumnViewModel>)Columns;
            ObservableCollection<TableRowViewModel> rows = (ObservableCollection<TableRowViewModel>)Rows;

            // If any of the collections is empty, Render stops before touching any element, and
            // the lines keep their previous size and place.
            if (cells.Count <= 0)
            {
                return;
            }

            if (rows.Count <= 0)
            {
                return;
            }

            if (columns.Count <= 0)
            {
                return;
            }


            // Border thickness in screen units; for example, thickness 1 at LayoutScale 2 gives 2.
            double realBorderThickness = scale * this.BorderThickness;
            bool isPrintView = vm.OwnerDocument.IsPrintView;
            SetBorder(isPrintView, _topBorder, scale, true);
            _topBorder.Width = width;

            SetBorder(isPrintView, _bottomBorder, scale, true);
            _bottomBorder.Width = width;
            // The bottom line is moved up by its own thickness so it lies inside the table box:
            // height 206 with realBorderThickness 2 gives top 204.
            Canvas.SetTop(_bottomBorder, height - realBorderThickness);

            SetBorder(isPrintView, _leftBorder, scale, true, false);
            // The vertical frame lines are shortened by half a thickness.
            _leftBorder.Height = height - realBorderThickness / 2;

            SetBorder(isPrintView, _rightBorder, scale, true, false);
            _rightBorder.Height = height - realBorderThickness / 2;
            Canvas.SetLeft(_rightBorder, width - realBorderThickness);

            // Space for cell content after all lines are taken off: n columns have n+1 vertical
            // lines. For example, width 306 with 2 columns and thickness 2 gives 306 - 6 = 300.
            double cellWidth = width;
            double cellHeight = height;
            cellWidth -= realBorderThickness * (columns.Count + 1);
            cellHeight -= realBorderThickness * (rows.Count + 1);

            // These totals are the base for every proportion below; for example, a row of height
            // 10 out of a total of 40 gets a quarter of cellHeight.
            double sumRowHeight = rows.Sum(r => r.Height.Value);
            double sumColumnWidth = columns.Sum(c => c.Width.Value);

            foreach (var cellView in _cellViews)
            {
                TableCellViewModel cell = cellView.ViewModel;

                // 纵向线条
                if (cell.Column + cell.ColumnSpan < columns.Count)
                {
                    var line = cellView.RightBorder;
                    SetBorder(isPrintView, line, scale, false, false);
                    double height1 = 0;
                    double top = 0;
                    double left = 0;

                    // top is the model height of the rows above the cell, left is the width of all
                    // columns up to the cell's right edge, and height1 is the height of the rows
                    // the cell spans.
                    for (int i = 0; i < cell.Row; i++)
                    {
                        TableRowViewModel row = rows[i];
                        top += row.Height.Value;
                    }

                    for (int i = 0; i < cell.Column + cell.ColumnSpan; i++)
                    {
                        TableColumnViewModel column = columns[i];
                        left += column.Width.Value;
                    }

                    for (int i = cell.Row; i < cell.Row + cell.RowSpan; i++)
                    {
                        TableRowViewModel row = rows[i];
                        height1 += row.Height.Value;
                    }

                    // Example with cellHeight 200, rows [10, 30] and thickness 2, for a cell in
                    // row 1: top = 10*200/40 + 2*2 - 1 = 53, half a line above the row, so it
                    // meets the horizontal line above; its height = 30*200/40 + 1*2 = 152.
                    top = top * cellHeight / sumRowHeight + (cell.Row + 1) * realBorderThickness - realBorderThickness / 2;
                    line.Height = height1 * cellHeight / sumRowHeight + (cell.RowSpan) * realBorderThickness ;
                    // The term (Column+ColumnSpan)*thickness counts the frame line and the
                    // interior lines to its left; with cellWidth 300, columns [20, 20] and
                    // thickness 2, a cell in column 0 gets left = 20*300/40 + 1*2 = 152.
                    left = left * cellWidth / sumColumnWidth + (cell.Column + cell.ColumnSpan) * realBorderThickness;

                    Canvas.SetTop(line, top);
                    Canvas.SetLeft(line, left);
                }
                // 横向线条
                if (cell.Row + cell.RowSpan < rows.Count)
                {
                    var line = cellView.BottomBorder;
                    SetBorder(isPrintView, line, scale, false, true);
                    double width1 = 0;
                    double top = 0;
                    double left = 0;
                    for (int i = 0; i < cell.Row + cell.RowSpan; i++)
                    {
                        TableRowViewModel row = rows[i];
                        top += row.Height.Value;
                    }

                    for (int i = 0; i < cell.Column; i++)
                    {
                        TableColumnViewModel column = columns[i];
                        left += column.Width.Value;
                    }

                    for (int i = cell.Column; i < cell.Column + cell.ColumnSpan; i++)
                    {
                        TableColumnViewModel column = columns[i];
                        width1 += column.Width.Value;
                    }

                    // top adds one thickness per line above, and left starts half a thickness
                    // before the cell's content. The width adds ColumnSpan thicknesses, so the
                    // line runs across the crossing with the vertical line at its right.
                    top = top * cellHeight / sumRowHeight + (cell.Row + cell.RowSpan) * realBorderThickness;
                    line.Width = width1 * cellWidth / sumColumnWidth + cell.ColumnSpan * realBorderThickness;
                    left = left * cellWidth / sumColumnWidth + (cell.Column + 1) * realBorderThickness - realBorderThickness / 2;

                    Canvas.SetTop(line, top);
                    Canvas.SetLeft(line, left);
                }

                // 内容
                var content = cellView.ContentContent;

                double left1 = 0;
                double right1 = 0;
                double top1 = 0;
                double bottom1 = 0;
                for (int i = 0; i < cell.Column; i++)
                {
                    TableColumnViewModel column = columns[i];
                    left1 += column.Width.Value;
                }

                for (int i = cell.Column; i < cell.Column + cell.ColumnSpan; i++)
                {
                    TableColumnViewModel column = columns[i];
                    right1 += column.Width.Value;
                }

                for (int i = 0; i < cell.Row; i++)
                {
                    TableRowViewModel row = rows[i];
                    top1 += row.Height.Value;
                }

                for (int i = cell.Row; i < cell.Row + cell.RowSpan; i++)
                {
                    TableRowViewModel row = rows[i];
                    bottom1 += row.Height.Value;
                }

                // Continuing the example, column 1 starts at 20*300/40 + 2*2 = 154, just past the
                // 2-wide line at 152. A cell spanning both columns is 40*300/40 + 1*2 = 302 wide,
                // taking in the interior line it covers.
                double left2 = left1 * cellWidth / sumColumnWidth + (cell.Column + 1) * realBorderThickness;
                double top2 = top1 * cellHeight / sumRowHeight + (cell.Row + 1) * realBorderThickness;
                double width2 = right1 * cellWidth / sumColumnWidth + (cell.ColumnSpan - 1) * realBorderThickness;
                double height2 = bottom1 * cellHeight / sumRowHeight + (cell.RowSpan - 1) * realBorderThickness;

                Canvas.SetLeft(content, left2);

                Canvas.SetTop(content, top2);

                // Clamped at zero because lines can use up more than the available space and make
                // the computed size negative.
                content.Width = Math.Max(0, width2);

                content.Height = Math.Max(0, height2);
               
            }
        }

        /// <summary>
        /// Styles one line for the current pass: layout rounding and pixel snapping are on only in
        /// print view. Stroke, visibility and dash pattern are bound to this view's properties. The
        /// stroke thickness is BorderThickness times scale, set on the line's cross axis. It runs
        /// on every Render, and each SetBinding replaces the binding from the previous pass.
        /// </summary>
        protected void SetBorder(bool isPrintView, SplitterLine line, double scale, bool isOuterBorder, bool isHorizontal = true)
        {
            RenderOptions.SetEdgeMode(line, EdgeMode.Unspecified);
            if (isPrintView)
            {
                line.UseLayoutRounding = true;
                line.SnapsToDevicePixels = true;
            }
            else
            {
                line.UseLayoutRounding = false;
                line.SnapsToDevicePixels = false;
            }

            Binding binding = new Binding("BorderBrush");
            binding.Source = this;
            line.SetBinding(Shape.StrokeProperty, binding);

            // A horizontal line takes its thickness as Height and a vertical one as Width; Render
            // then sets the length on the other axis.
            if (isHorizontal)
            {
                line.Height = BorderThickness * scale;
                line.StrokeThickness = line.Height;
            }
            else
            {
                line.Width = BorderThickness * scale;
                line.StrokeThickness = line.Width;
            }

            Binding binding1 = new Binding();
            binding1.Source = this;
            // Frame lines follow ShowOuterFrame and cell lines follow ShowInnerFrame, so either
            // group can be hidden alone.
            if (isOuterBorder)
            {
                binding1.Path = new PropertyPath("ShowOuterFrame");
            }
            else
            {
                binding1.Path = new PropertyPath("ShowInnerFrame");
            }

            // BooleanToVisibilityConverter maps false to Collapsed, so a hidden line takes no
            // space.
            binding1.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();

            line.SetBinding(UIElement.VisibilityProperty, binding1);


            Binding binding2 = new Binding("StrokeDashArray");
            binding2.Source = this;
            line.SetBinding(Shape.StrokeDashArrayProperty, binding2);

        }

        #endregion

        /// <summary>
        /// Holds the three elements created for one cell and the view model Render reads their
        /// placement from.
        /// </summary>
        internal class CellView
        {
            internal TableCellViewModel ViewModel { get; set; }

            internal SplitterLine RightBorder { get; set; }

            internal SplitterLine BottomBorder { get; set; }

            internal ContentControl ContentContent { get; set; }
        }
    }
}
