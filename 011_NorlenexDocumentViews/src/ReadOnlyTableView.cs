/*
 * Lays out a read-only table on a canvas: one SplitterLine per computed layout line and one
 * ContentControl per cell view model, each placed from the result of TableLayoutEngine.Compute.
 * Initialize tears down and rebuilds all children. It runs on Loaded, when Rows, Cells, Columns or
 * BorderThickness are replaced, and when any of those collections raises CollectionChanged. Render
 * only moves and resizes the existing children, and it runs again whenever the parent's
 * LayoutScaleChanged fires. The private lists _lineViews and _cellViews hold the children in
 * layout order, and Render pairs them by index or by view model. Unloaded removes the scale
 * handler and the collection handlers.
 */
using System;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.ViewModels.Tables;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using norlenex.Util;
using norlenex.Util.TableLayout;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia.Layout;

namespace Norlenex.Document.Views;

public class ReadOnlyTableView : Canvas
{
    /// <summary>
    /// These five properties are registered in the static constructor, so class handlers that
    /// trigger a rebuild can be attached there.
    /// </summary>
    public static StyledProperty<INotifyCollectionChanged> RowsProperty;
    public static StyledProperty<INotifyCollectionChanged> CellsProperty;
    public static StyledProperty<INotifyCollectionChanged> ColumnsProperty;
    public static StyledProperty<double> BorderThicknessProperty;
    public static StyledProperty<IBrush> BorderBrushProperty;

    public static readonly StyledProperty<bool> ShowOuterFrameProperty = AvaloniaProperty.Register<ReadOnlyTableView, bool>(nameof(ShowOuterFrame), true);

    public static readonly StyledProperty<bool> ShowInnerFrameProperty = AvaloniaProperty.Register<ReadOnlyTableView, bool>(nameof(ShowInnerFrame), true);

    /// <summary>
    /// Every line binds its StrokeDashArray to this property in SetBorder, so a change here
    /// restyles the lines without a rebuild.
    /// </summary>
    public static readonly StyledProperty<AvaloniaList<double>> StrokDashArrayProperty = AvaloniaProperty.Register<ReadOnlyTableView, AvaloniaList<double>>(nameof(StrokeDashArray));

    public static readonly StyledProperty<double> CellAngleProperty =
        AvaloniaProperty.Register<ReadOnlyTableView, double>(nameof(CellAngle), 0);

    public static readonly StyledProperty<Thickness> PaddingProperty = AvaloniaProperty.Register<ReadOnlyTableView, Thickness>(
            nameof(Padding));

    /// <summary>
    /// Initialize assigns these from the outer lines: a vertical line at X1 0 becomes the left
    /// border and any other outer vertical line the right border; horizontal lines are split the
    /// same way by Y1.
    /// </summary>
    private SplitterLine _topBorder;
    private SplitterLine _rightBorder;
    private SplitterLine _bottomBorder;
    private SplitterLine _leftBorder;
    /// <summary>
    /// The collection instances that currently have Structure_CollectionChanged attached, kept so a
    /// replaced collection can be detached before its successor is attached.
    /// </summary>
    private INotifyCollectionChanged _subscribedCells;
    private INotifyCollectionChanged _subscribedRows;
    private INotifyCollectionChanged _subscribedColumns;
    /// <summary>
    /// Built in vm.Cells order; Render compares its count with layout.CellRects and finds each
    /// cell's rectangle through its ViewModel.
    /// </summary>
    private List<CellView> _cellViews = [];
    /// <summary>
    /// Kept in the same order as layout.Lines, because Render pairs each line with its layout entry
    /// by index.
    /// </summary>
    private readonly List<SplitterLine> _lineViews = [];

    public ReadOnlyTableView()
    {
        Loaded += ReadOnlyTableView_Loaded;
        Unloaded += ReadOnlyTableView_Unloaded;
    }

    private void ReadOnlyTableView_Unloaded(object? sender, RoutedEventArgs e)
    {
        // Removing a handler that was never added has no effect, so this is safe even if
        // Initialize returned before subscribing.
        if (DataContext is TableViewModel vm)
            vm.Parent.LayoutScaleChanged -= Parent_LayoutScaleChanged;
        DetachCollectionChangedHandlers();
    }

    private void ReadOnlyTableView_Loaded(object? sender, RoutedEventArgs e)
    {
        Initialize();
    }

    static ReadOnlyTableView()
    {
        RowsProperty = AvaloniaProperty.Register<ReadOnlyTableView, INotifyCollectionChanged>(nameof(Rows));
        CellsProperty = AvaloniaProperty.Register<ReadOnlyTableView, INotifyCollectionChanged>(nameof(Cells));
        ColumnsProperty = AvaloniaProperty.Register<ReadOnlyTableView, INotifyCollectionChanged>(nameof(Columns));
        // Because the default is NaN, Initialize does nothing until a real thickness is set.
        BorderThicknessProperty = AvaloniaProperty.Register<ReadOnlyTableView, double>(nameof(BorderThickness), double.NaN);
        BorderBrushProperty = AvaloniaProperty.Register<ReadOnlyTableView, IBrush>(nameof(BorderBrush), Brushes.Black);


        // Each of these property changes rebuilds all children, not just the affected part.
        RowsProperty.Changed.AddClassHandler<ReadOnlyTableView>((view, _) => view.Initialize());
        CellsProperty.Changed.AddClassHandler<ReadOnlyTableView>((view, _) => view.Initialize());
        ColumnsProperty.Changed.AddClassHandler<ReadOnlyTableView>((view, _) => view.Initialize());
        BorderThicknessProperty.Changed.AddClassHandler<ReadOnlyTableView>((view, _) => view.Initialize());
    }

    public bool ShowOuterFrame
    {
        get => GetValue(ShowOuterFrameProperty);
        set => SetCurrentValue(ShowOuterFrameProperty, value);
    }

    public bool ShowInnerFrame
    {
        get => GetValue(ShowInnerFrameProperty);
        set => SetCurrentValue(ShowInnerFrameProperty, value);
    }
    
    public Thickness Padding
    {
        get => GetValue(PaddingProperty);
        set => SetCurrentValue(PaddingProperty, value);
    }

    public double CellAngle
    {
        get => GetValue(CellAngleProperty);
        set => SetCurrentValue(CellAngleProperty, value);
    }

    public AvaloniaList<double> StrokeDashArray
    {
        get => GetValue(StrokDashArrayProperty);
        set => SetCurrentValue(StrokDashArrayProperty, value);
    }

    public INotifyCollectionChanged Cells
    {
        get => GetValue(CellsProperty);
        set => SetCurrentValue(CellsProperty, value);
    }

    public INotifyCollectionChanged Rows
    {
        get => GetValue(RowsProperty);
        set => SetCurrentValue(RowsProperty, value);
    }

    public INotifyCollectionChanged Columns
    {
        get => GetValue(ColumnsProperty);
        set => SetCurrentValue(ColumnsProperty, value);
    }

    public double BorderThickness
    {
        get => GetValue(BorderThicknessProperty);
        set => SetCurrentValue(BorderThicknessProperty, value);
    }

    public Brush BorderBrush
    {
        // A Brush is returned unchanged, another solid-color brush is copied into a new
        // SolidColorBrush with the same color and opacity, and any other value comes back as null.
        get => GetValue(BorderBrushProperty) switch
        {
            Brush b => b,
            ISolidColorBrush s => new SolidColorBrush(s.Color, s.Opacity),
            _ => null!
        };
        set => SetCurrentValue(BorderBrushProperty, value);
    }

    protected virtual void Initialize()
    {
        // 验证必要条件
        try
        {
            if (Cells == null || Rows == null || Columns == null)
                return;

            if (DataContext is not TableViewModel vm) return;
            if (double.IsNaN(BorderThickness)) return;

            // If this check fails, the method returns before Children is cleared, so the previous
            // rendering stays on screen.
            if (!HasValidCellBounds(vm))
                return;

            // SubscribeToCollection does nothing for an instance that is already attached, so
            // repeated rebuilds do not stack handlers.
            AttachCollectionChangedHandlers();
            // The handler is removed before it is added, so repeated Initialize calls leave
            // exactly one subscription on the parent.
            vm.Parent.LayoutScaleChanged -= Parent_LayoutScaleChanged;
            vm.Parent.LayoutScaleChanged += Parent_LayoutScaleChanged;

            // 计算布局
            var input = TableLayoutAdapter.CreateInput(vm);
            var layout = TableLayoutEngine.Compute(input);


            Children.Clear();
            _cellViews.Clear();
            _lineViews.Clear();

            foreach (var lineView in layout.Lines)
            {
                var v = new SplitterLine()
                {
                    IsVertical = lineView.IsVertical,
                };
                _lineViews.Add(v);
                Children.Add(v);
                if (lineView.IsOuter)
                {
                    if (lineView.IsVertical)
                    {
                        // An outer vertical line starting at x 0 is treated as the left edge, and
                        // any other outer vertical line as the right edge.
                        if (lineView.X1 == 0)
                            _leftBorder = v;
                        else
                            _rightBorder = v;
                    }
                    else
                    {
                        if (lineView.Y1 == 0)
                            _topBorder = v;
                        else
                            _bottomBorder = v;
                    }
                }
            }

            // 创建单元格视图
            foreach (var cell in vm.Cells)
            {
                // CellView is only a holder. Just the ContentControl goes into Children, and the
                // holder links it to its view model for Render.
                var cellView = new CellView();
                var contentControl = new ContentControl();
                contentControl.Content = cell;
                cellView.ContentContent = contentControl;
                cellView.ViewModel = cell;
                Children.Add(contentControl);
                _cellViews.Add(cellView);
            }

            // 更新位置和大小
            Render(vm);
        }
        catch(Exception ex)
        {
            // Exceptions are logged and swallowed, which can leave the canvas partly rebuilt.
            Log.Error($"Error:{ex}");
        }
    }

    private void Parent_LayoutScaleChanged(object? sender, EventArgs e)
    {
        if (DataContext is not TableViewModel vm)
            return;
        Render(vm);
    }

    private void Render(TableViewModel vm)
    {
        var input = TableLayoutAdapter.CreateInput(vm);
        var layout = TableLayoutEngine.Compute(input);

        // A count mismatch means the structure changed, so a full rebuild replaces the
        // repositioning. Initialize ends by calling Render with freshly built lists.
        if (layout.Lines.Count != _lineViews.Count || layout.CellRects.Count != _cellViews.Count)
        {
            Initialize();
            return;
        }

        // Without an owning document, the scale defaults to 1 and the print view is off.
        double scale = vm.OwnerDocument?.LayoutScale ?? 1;
        bool isPrintView = vm.OwnerDocument?.IsPrintView ?? false;

        for (var i = 0; i < layout.Lines.Count; i++)
            ApplyLineLayout(_lineViews[i], layout.Lines[i], input.BorderThickness, scale, isPrintView);

        // Rectangles are keyed by cell view model. A duplicate key makes ToDictionary throw, and a
        // cell with no rectangle makes the lookup below throw.
        var cellRects = layout.CellRects.ToDictionary(rect => rect.Key);
        foreach (var cell in _cellViews)
        {
            var rect = cellRects[cell.ViewModel!];
            Canvas.SetLeft(cell.ContentContent, rect.X);
            Canvas.SetTop(cell.ContentContent, rect.Y);
            cell.ContentContent!.Width = rect.Width;
            cell.ContentContent!.Height = rect.Height;
        }
    }

    /// <summary>
    /// Centers the line on its layout coordinate across its thickness. For example, a vertical line
    /// at X1 100 with thickness 2 gets left 99 and spans from Y1 to Y2.
    /// </summary>
    private static void PositionLine(SplitterLine line, TableLayoutLine layoutLine, double thickness)
    {
        line.IsVertical = layoutLine.IsVertical;
        if (layoutLine.IsVertical)
        {
            // A reversed pair of coordinates is clamped to zero length instead of a negative size.
            line.Height = Math.Max(0, layoutLine.Y2 - layoutLine.Y1);
            Canvas.SetLeft(line, layoutLine.X1 - (thickness / 2d));
            Canvas.SetTop(line, layoutLine.Y1);
        }
        else
        {
            line.Width = Math.Max(0, layoutLine.X2 - layoutLine.X1);
            Canvas.SetLeft(line, layoutLine.X1);
            Canvas.SetTop(line, layoutLine.Y1 - (thickness / 2d));
        }
    }

    private void ApplyLineLayout(SplitterLine line, TableLayoutLine layoutLine, double thickness, double scale, bool isPrintView)
    {
        // SetBorder sets the size across the line and PositionLine sets its length and position;
        // the line counts as horizontal when the layout line is not vertical.
        SetBorder(isPrintView, line, scale, layoutLine.IsOuter, !layoutLine.IsVertical);
        PositionLine(line, layoutLine, thickness);
    }

    private bool HasValidCellBounds(TableViewModel vm)
    {
        // Every cell must start at a non-negative row and column, and its span must fit inside the
        // grid, with spans below 1 counted as 1. For example, Row 2 with RowSpan 0 in a table of 3
        // rows gives 2 + 1 = 3 <= 3, which passes.
        return vm.Cells.All(cell =>
            cell.Row >= 0 &&
            cell.Column >= 0 &&
            cell.Row + Math.Max(1, cell.RowSpan) <= vm.Rows.Count &&
            cell.Column + Math.Max(1, cell.ColumnSpan) <= vm.Columns.Count);
    }

    private void AttachCollectionChangedHandlers()
    {
        SubscribeToCollection(ref _subscribedCells, Cells);
        SubscribeToCollection(ref _subscribedRows, Rows);
        SubscribeToCollection(ref _subscribedColumns, Columns);
    }

    private void DetachCollectionChangedHandlers()
    {
        SubscribeToCollection(ref _subscribedCells, null);
        SubscribeToCollection(ref _subscribedRows, null);
        SubscribeToCollection(ref _subscribedColumns, null);
    }

    /// <summary>
    /// Passing the field by ref lets one helper manage all three subscriptions. The same instance
    /// is a no-op, and passing null only detaches.
    /// </summary>
    private void SubscribeToCollection(ref INotifyCollectionChanged? subscribedCollection, INotifyCollectionChanged? collection)
    {
        if (ReferenceEquals(subscribedCollection, collection))
            return;

        if (subscribedCollection is not null)
            subscribedCollection.CollectionChanged -= Structure_CollectionChanged;

        subscribedCollection = collection;

        if (subscribedCollection is not null)
            subscribedCollection.CollectionChanged += Structure_CollectionChanged;
    }

    /// <summary>
    /// Any add, remove, move or reset in cells, rows or columns leads to a full rebuild.
    /// </summary>
    private void Structure_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Initialize();
    }

    protected void SetBorder(bool isPrintView, SplitterLine line, double scale, bool isOuterBorder,
        bool isHorizontal = true)
    {
        RenderOptions.SetEdgeMode(line, EdgeMode.Unspecified);
        if (isPrintView)
        {
            line.UseLayoutRounding = true;
            line.UseLayoutRounding = true;
        }
        else
        {
            line.UseLayoutRounding = false;
            line.UseLayoutRounding = false;
        }

        // Binding the stroke to this view's BorderBrush lets brush changes reach every line
        // without rebuilding it.
        line.Bind(Shape.StrokeProperty, new Binding("BorderBrush")
        {
            Source = this
        });
        if (isHorizontal)
        {
            // The size across the line and the stroke both scale with the document. For example,
            // BorderThickness 1 at scale 1.5 gives Height 1.5 and StrokeThickness 1.5.
            line.Height = BorderThickness * scale;
            line.StrokeThickness = line.Height;
        }
        else
        {
            line.Width = BorderThickness * scale;
            line.StrokeThickness = line.Width;
        }


        // Visibility follows ShowOuterFrame for outer lines and ShowInnerFrame for inner ones, so
        // a frame can be toggled without a rebuild.
        line.Bind(Visual.IsVisibleProperty, new Binding()
        {
            Source = this,
            Path = isOuterBorder ? "ShowOuterFrame" : "ShowInnerFrame"
        });

        line.Bind(Shape.StrokeDashArrayProperty, new Binding("StrokeDashArray")
        {
            Source = this
        });
    }

    /// <summary>
    /// A plain holder, not a control, that pairs a cell view model with the ContentControl showing
    /// it on the canvas.
    /// </summary>
    internal class CellView
    {
        internal TableCellViewModel? ViewModel { get; set; }
        internal ContentControl? ContentContent { get; set; }
    }
}
