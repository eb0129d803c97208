/*
 * Lays out a table on a Canvas by building one TableCellView per cell, one SplitterLine per layout
 * line and a transparent drag handle on each interior boundary it can match, all placed from
 * TableLayoutEngine results. Initialize tears down and rebuilds these children when the
 * DataContext or the Cells, Rows or Columns collections change. Render only repositions and
 * restyles them, and falls back to Initialize when the line or cell counts no longer match.
 * Pointer input drives marquee selection, boundary dragging that rewrites two neighbouring star
 * weights, and click selection when a handle press never passes the drag threshold. Subscriptions
 * are kept in fields so unload or a context change can undo them.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Converters;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.ViewModels.Tables;
using norlenex.Util.TableLayout;
using norlenex.Util;
using norlenex.util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Norlenex.Document.Views;

public class TableView : Canvas
{
    /// <summary>
    /// Smallest star weight either side of a dragged boundary may shrink to. ApplyResize does
    /// nothing when the two weights together are below twice this.
    /// </summary>
    private const double MinimumWeight = 0.1;
    /// <summary>
    /// Marquee rectangle, created once in the constructor. ClearLayoutChildren removes only cells,
    /// lines and handles, so this stays in Children across rebuilds.
    /// </summary>
    private readonly Rectangle _rectSelectBorder;
    /// <summary>
    /// Keyed by the cell view model objects from vm.Cells. Render looks every key up in the
    /// layout's CellRects, so each key must also be a CellRects key.
    /// </summary>
    private readonly Dictionary<object, TableCellView> _cells = [];
    /// <summary>
    /// Index-aligned with layout.Lines: Render pairs entry i with line i, which is why a count
    /// mismatch forces a rebuild.
    /// </summary>
    private readonly List<SplitterLine> _lineViews = [];
    private readonly List<ResizeHandleView> _resizeHandles = [];
    /// <summary>
    /// Row and column items whose PropertyChanged is hooked, remembered so exactly these can be
    /// unhooked later.
    /// </summary>
    private readonly List<INotifyPropertyChanged> _structureItems = [];

    /// <summary>
    /// The collections currently hooked, compared by reference in SubscribeCollection so hooking
    /// the same instance again does nothing.
    /// </summary>
    private INotifyCollectionChanged? _subscribedCells;
    private INotifyCollectionChanged? _subscribedRows;
    private INotifyCollectionChanged? _subscribedColumns;
    /// <summary>
    /// Non-null means view model events are attached, which makes AttachViewModelHandlers a no-op
    /// until DetachViewModelHandlers clears it.
    /// </summary>
    private TableViewModel? _subscribedViewModel;
    /// <summary>
    /// Window captured at load so the handler can still be removed at unload, when GetWindow may no
    /// longer find it.
    /// </summary>
    private Window? _window;
    /// <summary>
    /// Set when a resize handle is pressed and cleared by EndResizeDrag. Move and release handlers
    /// act only while it is non-null.
    /// </summary>
    private ResizeDrag? _resizeDrag;
    /// <summary>
    /// Marquee anchor in this view's coordinates.
    /// </summary>
    private Point _startPoint;

    /// <summary>
    /// Initialize needs all three collection properties to be non-null, and a change to any of them
    /// rebuilds. The cells actually created come from the view model's Cells list.
    /// </summary>
    public static readonly StyledProperty<INotifyCollectionChanged?> CellsProperty =
        AvaloniaProperty.Register<TableView, INotifyCollectionChanged?>(nameof(Cells));

    public static readonly StyledProperty<INotifyCollectionChanged?> RowsProperty =
        AvaloniaProperty.Register<TableView, INotifyCollectionChanged?>(nameof(Rows));

    public static readonly StyledProperty<INotifyCollectionChanged?> ColumnsProperty =
        AvaloniaProperty.Register<TableView, INotifyCollectionChanged?>(nameof(Columns));

    /// <summary>
    /// The NaN default keeps Initialize from building anything until a real thickness is assigned.
    /// </summary>
    public static readonly StyledProperty<double> BorderThicknessProperty =
        AvaloniaProperty.Register<TableView, double>(nameof(BorderThickness), defaultValue: double.NaN);

    public static readonly StyledProperty<IBrush?> BorderBrushProperty =
        AvaloniaProperty.Register<TableView, IBrush?>(nameof(BorderBrush), defaultValue: Brushes.Black);

    public static readonly StyledProperty<bool> ShowOuterFrameProperty =
        AvaloniaProperty.Register<TableView, bool>(nameof(ShowOuterFrame), defaultValue: true);

    public static readonly StyledProperty<bool> ShowInnerFrameProperty =
        AvaloniaProperty.Register<TableView, bool>(nameof(ShowInnerFrame), defaultValue: true);

    public static readonly StyledProperty<AvaloniaList<double>?> StrokeDashArrayProperty =
        AvaloniaProperty.Register<TableView, AvaloniaList<double>?>(nameof(StrokeDashArray));

    /// <summary>
    /// SetCurrentValue changes the value without removing a binding set on the property.
    /// </summary>
    public INotifyCollectionChanged? Cells { get => GetValue(CellsProperty); set => SetCurrentValue(CellsProperty, value); }
    public INotifyCollectionChanged? Rows { get => GetValue(RowsProperty); set => SetCurrentValue(RowsProperty, value); }
    public INotifyCollectionChanged? Columns { get => GetValue(ColumnsProperty); set => SetCurrentValue(ColumnsProperty, value); }

    public double BorderThickness
    {
        get => GetValue(BorderThicknessProperty);
        set => SetCurrentValue(BorderThicknessProperty, value);
    }

    public IBrush? BorderBrush
    {
        get => GetValue(BorderBrushProperty);
        set => SetCurrentValue(BorderBrushProperty, value);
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

    public AvaloniaList<double>? StrokeDashArray
    {
        get => GetValue(StrokeDashArrayProperty);
        set => SetCurrentValue(StrokeDashArrayProperty, value);
    }

    /// <summary>
    /// Structural properties trigger a full rebuild, while appearance properties only re-run Render
    /// on the existing children.
    /// </summary>
    static TableView()
    {
        CellsProperty.Changed.AddClassHandler<TableView>((view, _) => view.Initialize());
        RowsProperty.Changed.AddClassHandler<TableView>((view, _) => view.Initialize());
        ColumnsProperty.Changed.AddClassHandler<TableView>((view, _) => view.Initialize());
        BorderThicknessProperty.Changed.AddClassHandler<TableView>((view, _) => view.Render());
        BorderBrushProperty.Changed.AddClassHandler<TableView>((view, _) => view.Render());
        ShowOuterFrameProperty.Changed.AddClassHandler<TableView>((view, _) => view.Render());
        ShowInnerFrameProperty.Changed.AddClassHandler<TableView>((view, _) => view.Render());
        StrokeDashArrayProperty.Changed.AddClassHandler<TableView>((view, _) => view.Render());
    }

    public TableView()
    {
        _rectSelectBorder = CreateSelectionBorder();
        _rectSelectBorder.SetValue(ZIndexProperty, 4);
        Children.Add(_rectSelectBorder);
        Loaded += TableView_Loaded;
        Unloaded += TableView_Unloaded;
        DataContextChanged += TableView_DataContextChanged;
        SizeChanged += TableView_SizeChanged;
        PointerPressed += TableView_PointerPressed;
        PointerMoved += TableView_PointerMoved;
        PointerReleased += TableView_PointerReleased;
        PointerCaptureLost += TableView_PointerCaptureLost;
    }

    /// <summary>
    /// The StrokeThickness binding replaces the literal thickness of 1 once it resolves against the
    /// DataContext's OwnerDocument.ActualScale. Hit testing is off, so presses reach the cells
    /// underneath.
    /// </summary>
    private static Rectangle CreateSelectionBorder() => new()
    {
        IsVisible = false,
        Stroke = Brushes.Orange,
        StrokeThickness = 1,
        IsHitTestVisible = false,
        [!Shape.StrokeThicknessProperty] = new Binding("OwnerDocument.ActualScale")
        {
            Converter = new ReverseDoubleConverter()
        }
    };

    private void TableView_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var window = this.GetWindow();
        if (window != null)
        {
            window.PointerPressed -= Window_PointerPressed;
            // Tunnel routing with handledEventsToo lets this handler see every press in the
            // window, even ones a child has already handled.
            window.AddHandler(PointerPressedEvent, Window_PointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: true);
            _window = window;
        }

        // Handlers are attached before Initialize, so later view model changes reach a view that
        // has just been built.
        AttachViewModelHandlers();
        Initialize();
    }

    private void TableView_Unloaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // No event args are passed, so only the drag state is dropped and no pointer capture is
        // released here.
        EndResizeDrag();
        // The view is already out of the visual tree here, so the window it was loaded in is
        // used.
        var window = _window ?? this.GetWindow();
        _window = null;
        if (window != null)
        {
            window.PointerPressed -= Window_PointerPressed;
        }

        DetachViewModelHandlers();
        DetachCollectionChangedHandlers();
    }

    private void TableView_DataContextChanged(object? sender, EventArgs e)
    {
        // Detach comes first because AttachViewModelHandlers ignores the call while a previous
        // view model is still recorded.
        DetachViewModelHandlers();
        AttachViewModelHandlers();
        Initialize();
    }

    /// <summary>
    /// Presses inside this view's own bounds are ignored; a press anywhere else ends editing on
    /// every selected cell.
    /// </summary>
    private void Window_PointerPressed(object? sender, PointerEventArgs e)
    {
        if (new Rect(this.Bounds.Size).Contains(e.GetPosition(this)))
            return;

        if (DataContext is not TableViewModel vm)
            return;

        // ToList takes a snapshot, so SelectedCells changing in response to IsEditing does not
        // disturb the loop.
        foreach (var item in vm.SelectedCells.ToList())
        {
            item.IsEditing = false;
        }
    }

    /// <summary>
    /// Finds the first cell whose bounds, translated into this view's coordinates, contain the
    /// point. If that cell has no cell view model, the search stops without acting.
    /// </summary>
    private void Vm_EditBegin(object? sender, Point point)
    {
        foreach (var cell in _cells.Values)
        {
            if (cell.TranslatePoint(new Point(), this) is Point p)
            {
                Rect r = cell.Bounds;
                r = new Rect(p, r.Size);
                if (r.Contains(point))
                {
                    if (cell.DataContext is not TableCellViewModel cellViewModel)
                        return;

                    // The action and the EditTextBox search run together in the delayed call, so
                    // the search sees whatever the action put into the cell's tree. The cell
                    // itself gets focus when no edit box is found.
                    UIAction.DelayRun(() =>
                    {
                        cellViewModel.ApplyPointerAction(TablePointerAction.EditBegin);
                        var edit = cell.GetVisualDescendants().OfType<EditTextBox>().FirstOrDefault();
                        (edit as Control ?? cell).Focus();
                    }, 100);
                    return;
                }
            }
        }
    }

    private void TableView_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Resize handles mark their press as handled, so pressing a handle never starts a marquee.
        if (e.Handled)
            return;

        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;

        if (DataContext is not TableViewModel vm)
            return;

        // A marquee starts only when ResolveDrag, given the current selection count, returns
        // ResetMarqueeSelection.
        var action = TablePointerInteraction.ResolveDrag(vm.SelectedCells.Count);
        if (action != TablePointerAction.ResetMarqueeSelection)
            return;

        _startPoint = e.GetPosition(this);
        // The border starts at the 3-unit minimum and stays hidden until DrawSelection sees the
        // drag reach that size.
        _rectSelectBorder.Width = 3;
        _rectSelectBorder.Height = 3;

        SetLeft(_rectSelectBorder, _startPoint.X);
        SetTop(_rectSelectBorder, _startPoint.Y);

        // These tunnel handlers are added on each marquee press and removed in FinishSelection, so
        // they live only for one drag.
        AddHandler(PointerMovedEvent, DrawSelection, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        AddHandler(PointerReleasedEvent, EndSelection, Avalonia.Interactivity.RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// Builds a normalized rectangle from anchor and pointer. Example: anchor (10,10), pointer
    /// (4,30) gives x=4, y=10, width 6, height 20, which is visible. Pointer (11,12) gives 1 by 2,
    /// so the border hides and the selection is left unchanged.
    /// </summary>
    private void DrawSelection(object? sender, PointerEventArgs e)
    {
        // A move with the left button up means the release was missed, so the marquee is closed
        // here instead.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            FinishSelection();
            return;
        }

        var position = e.GetPosition(this);
        double x = Math.Min(_startPoint.X, position.X);
        double y = Math.Min(_startPoint.Y, position.Y);
        double width = Math.Abs(_startPoint.X - position.X);
        double height = Math.Abs(_startPoint.Y - position.Y);
        bool isVisible = width >= 3 || height >= 3;

        _rectSelectBorder.IsVisible = isVisible;
        _rectSelectBorder.Width = Math.Max(3, width);
        _rectSelectBorder.Height = Math.Max(3, height);
        SetLeft(_rectSelectBorder, x);
        SetTop(_rectSelectBorder, y);

        if (!isVisible)
            return;

        // Uses the clamped border size, so a thin drag still tests at least 3 units across.
        var rect = new Rect(x, y, _rectSelectBorder.Width, _rectSelectBorder.Height);
        UpdateSelection(rect);
    }

    private void EndSelection(object? sender, PointerReleasedEventArgs e)
    {
        FinishSelection();
    }

    private void FinishSelection()
    {
        RemoveHandler(PointerMovedEvent, DrawSelection);
        RemoveHandler(PointerReleasedEvent, EndSelection);
        _rectSelectBorder.IsVisible = false;
    }

    /// <summary>
    /// Collects each cell's rectangle in view coordinates and lets ResolveMarqueeCells choose the
    /// hits. Hits are multi-selected and leave editing; previously selected cells that are not hit
    /// are deselected. Other cells are left alone.
    /// </summary>
    private void UpdateSelection(Rect selection)
    {
        var cellRects = new List<(TableCellViewModel Cell, double X, double Y, double Width, double Height)>();
        foreach (var item in _cells)
        {
            var cell = item.Value;
            if (cell.TranslatePoint(new Point(), this) is not Point point)
                continue;
            if (item.Key is TableCellViewModel cellViewModel)
            {
                cellRects.Add((cellViewModel, point.X, point.Y, item.Value.Bounds.Width, item.Value.Bounds.Height));
            }
        }
        var selected = new HashSet<TableCellViewModel>(
            TablePointerInteraction.ResolveMarqueeCells(cellRects, selection.X, selection.Y, selection.Width, selection.Height));

        foreach (var item in _cells)
        {
            if (item.Key is not TableCellViewModel cellViewModel)
                continue;

            if (selected.Contains(cellViewModel))
            {
                cellViewModel.MutilSelect();
                cellViewModel.IsEditing = false;
            }
            else if (cellViewModel.IsSelected)
            {
                cellViewModel.IsEditing = false;
                cellViewModel.IsSelected = false;
            }
        }
    }

    private void TableView_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Skipping equal sizes avoids a full layout pass when nothing moved.
        if (e.PreviousSize == e.NewSize)
            return;

        Render();
    }

    /// <summary>
    /// Rebuilds every cell, line and handle view from scratch. Any exception is logged and
    /// swallowed, which can leave the view partly built.
    /// </summary>
    private void Initialize()
    {
        try
        {
            // When any guard fails, including cells that reach outside the row or column counts,
            // the previous children stay as they are.
            if (DataContext is not TableViewModel vm || Cells is null || Rows is null || Columns is null
                || double.IsNaN(BorderThickness) || !HasValidCellBounds(vm))
                return;

            // Subscriptions are refreshed before the rebuild, so row and column items added since
            // the last call are hooked too.
            AttachCollectionChangedHandlers();
            ClearLayoutChildren();

            // One layout result feeds line creation, handle creation and the first positioning
            // pass.
            var layout = TableLayoutEngine.Compute(TableLayoutAdapter.CreateInput(vm));
            foreach (var cell in vm.Cells)
            {
                var view = new TableCellView { DataContext = cell };
                _cells.Add(cell, view);
                this.Children.Add(view);
                view.SetValue(ZIndexProperty, 1);
            }

            foreach (var layoutLine in layout.Lines)
            {
                // Lines ignore hits so presses fall through to the cells and handles.
                var line = new SplitterLine { IsVertical = layoutLine.IsVertical, IsHitTestVisible = false };
                _lineViews.Add(line);
                this.Children.Add(line);
                line.SetValue(ZIndexProperty, 2);
            }

            CreateResizeHandles(layout, vm);
            Render(layout, vm);
        }
        catch (Exception error)
        {
            Log.Error($"Error:{error}");
        }
    }

    private void ClearLayoutChildren()
    {
        foreach (var cell in _cells.Values)
        {
            this.Children.Remove(cell);
        }

        foreach (var line in _lineViews)
        {
            this.Children.Remove(line);
        }

        foreach (var handle in _resizeHandles)
        {
            this.Children.Remove(handle);
        }

        // The maps are cleared only after their views leave Children. Clearing first would lose
        // the references needed to remove them.
        _cells.Clear();
        _lineViews.Clear();
        _resizeHandles.Clear();
    }

    /// <summary>
    /// Recomputes the layout from the view model on every call and returns when nothing has been
    /// built. If the number of lines or cells changed, it rebuilds instead, because index pairing
    /// would no longer hold.
    /// </summary>
    private void Render()
    {
        if (DataContext is not TableViewModel vm || _cells.Count == 0)
            return;

        var layout = TableLayoutEngine.Compute(TableLayoutAdapter.CreateInput(vm));
        if (layout.Lines.Count != _lineViews.Count || layout.CellRects.Count != _cells.Count)
        {
            Initialize();
            return;
        }

        Render(layout, vm);
    }

    private void Render(TableLayoutResult layout, TableViewModel vm)
    {
        // ToDictionary requires unique keys, and the lookup below requires every cell key to be
        // present.
        var rectsByKey = layout.CellRects.ToDictionary(rect => rect.Key);
        foreach (var item in _cells)
        {
            var rect = rectsByKey[item.Key];
            SetLeft(item.Value, rect.X);
            SetTop(item.Value, rect.Y);
            item.Value.Width = rect.Width;
            item.Value.Height = rect.Height;
        }

        // A negative border thickness from the adapter is treated as zero.
        double thickness = Math.Max(0, TableLayoutAdapter.CreateInput(vm).BorderThickness);
        for (int index = 0; index < layout.Lines.Count; index++)
        {
            var line = _lineViews[index];
            var layoutLine = layout.Lines[index];
            line.IsVertical = layoutLine.IsVertical;
            line.Stroke = BorderBrush;
            line.StrokeThickness = thickness;
            line.StrokeLineCap = PenLineCap.Flat;
            line.StrokeDashArray = StrokeDashArray;
            // Outer and inner lines are shown or hidden separately by the two frame properties.
            line.IsVisible = layoutLine.IsOuter ? ShowOuterFrame : ShowInnerFrame;
            PositionLine(line, layoutLine, thickness);
        }

        PositionResizeHandles(layout, vm);
    }

    /// <summary>
    /// Centers the stroke on the layout coordinate. Example: a vertical line at X1=100 with
    /// thickness 2 gets left 99 and width 2. Negative extents are clamped to zero.
    /// </summary>
    private static void PositionLine(SplitterLine line, TableLayoutLine layoutLine, double thickness)
    {
        if (layoutLine.IsVertical)
        {
            line.Width = thickness;
            line.Height = Math.Max(0, layoutLine.Y2 - layoutLine.Y1);
            SetLeft(line, layoutLine.X1 - thickness / 2);
            SetTop(line, layoutLine.Y1);
        }
        else
        {
            line.Width = Math.Max(0, layoutLine.X2 - layoutLine.X1);
            line.Height = thickness;
            SetLeft(line, layoutLine.X1);
            SetTop(line, layoutLine.Y1 - thickness / 2);
        }
    }

    /// <summary>
    /// Outer lines get no handle, nor do interior lines that GetBoundaryIndex cannot match to a row
    /// or column boundary. Each handle stores both its boundary index and its line index.
    /// </summary>
    private void CreateResizeHandles(TableLayoutResult layout, TableViewModel vm)
    {
        for (int index = 0; index < layout.Lines.Count; index++)
        {
            var layoutLine = layout.Lines[index];
            if (layoutLine.IsOuter)
                continue;

            var boundaryIndex = GetBoundaryIndex(vm, layoutLine);
            if (boundaryIndex <= 0)
                continue;

            var handle = new ResizeHandleView(layoutLine.IsVertical, boundaryIndex, index)
            {
                Background = Brushes.Transparent,
                Cursor = new Cursor(layoutLine.IsVertical ? StandardCursorType.SizeWestEast : StandardCursorType.SizeNorthSouth),
            };
            handle.PointerPressed += ResizeHandle_PointerPressed;
            _resizeHandles.Add(handle);
            this.Children.Add(handle);
            handle.SetValue(ZIndexProperty, 3);
        }
    }

    private void PositionResizeHandles(TableLayoutResult layout, TableViewModel vm)
    {
        // A 6-pixel grab width is converted to local units using the document scale, so the hit
        // area keeps the same on-screen size at any zoom.
        double thickness = TableResizeHit.ToLocalThickness(6, GetVisualScale(vm));
        foreach (var handle in _resizeHandles)
        {
            var layoutLine = layout.Lines[handle.LayoutLineIndex];
            if (layoutLine.IsVertical)
            {
                handle.Width = thickness;
                handle.Height = Math.Max(0, layoutLine.Y2 - layoutLine.Y1);
                SetLeft(handle, layoutLine.X1 - thickness / 2);
                SetTop(handle, layoutLine.Y1);
            }
            else
            {
                handle.Width = Math.Max(0, layoutLine.X2 - layoutLine.X1);
                handle.Height = thickness;
                SetLeft(handle, layoutLine.X1);
                SetTop(handle, layoutLine.Y1 - thickness / 2);
            }
        }
    }

    /// <summary>
    /// Finds which boundary a line sits on by walking cumulative weight shares along the table's
    /// scaled length. Example: widths 1, 1, 2 with length 200 give boundaries at 50 and 100, so a
    /// line at X1=100 returns 2. The match tolerance is 0.01. Fewer than two weights, or no match,
    /// returns -1.
    /// </summary>
    private static int GetBoundaryIndex(TableViewModel vm, TableLayoutLine line)
    {
        var weights = (line.IsVertical
            ? vm.Columns.Select(column => column.Model.Width)
            : vm.Rows.Select(row => row.Model.Height))
            .Select(weight => Math.Max(0, weight))
            .ToArray();
        if (weights.Length < 2)
            return -1;
        // When every weight is zero or negative, all tracks are treated as equal so the shares
        // stay defined.
        if (weights.All(weight => weight <= 0))
            weights = weights.Select(_ => 1.0).ToArray();

        double total = weights.Sum();
        double lineLength = line.IsVertical
            ? vm.Width * (vm.OwnerDocument?.LayoutScale ?? 1)
            : vm.Height * (vm.OwnerDocument?.LayoutScale ?? 1);
        double linePosition = line.IsVertical ? line.X1 : line.Y1;
        double cumulative = 0;
        // The last track's far edge is never tested, so only interior boundaries can match.
        for (int index = 0; index < weights.Length - 1; index++)
        {
            cumulative += weights[index] / total * lineLength;
            if (Math.Abs(cumulative - linePosition) < 0.01)
                return index + 1;
        }
        return -1;
    }

    private void ResizeHandle_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left press on a handle with a table view model starts a drag.
        if (sender is not ResizeHandleView handle
            || !e.GetCurrentPoint(handle).Properties.IsLeftButtonPressed
            || DataContext is not TableViewModel vm)
            return;

        var weights = GetAdjacentWeights(vm, handle);
        // Weights are frozen at press time, so each move is computed from the original split
        // rather than added on top of earlier moves.
        _resizeDrag = new ResizeDrag(handle, e.GetPosition(this), weights.FirstWeight, weights.SecondWeight);
        // Capture keeps move and release events coming to the handle, and they bubble to this
        // view's handlers, even when the pointer leaves the thin handle.
        e.Pointer.Capture(handle);
        // Marking the press handled stops TableView_PointerPressed from starting a marquee.
        e.Handled = true;
    }

    private void TableView_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (_resizeDrag == null || DataContext is not TableViewModel vm)
            return;

        var point = e.GetPosition(this);
        double delta = _resizeDrag.Handle.IsVertical
            ? point.X - _resizeDrag.StartPoint.X
            : point.Y - _resizeDrag.StartPoint.Y;
        if (!_resizeDrag.IsActive)
        {
            // Until the pointer moves at least 3 screen pixels along the handle's axis, nothing is
            // resized. Once passed, the drag stays active until it ends.
            if (!TableResizeHit.ExceedsDragThreshold(delta, GetVisualScale(vm), minimumPixelDelta: 3))
                return;
            _resizeDrag.IsActive = true;
        }

        ApplyResize(vm, _resizeDrag.Handle, _resizeDrag.FirstWeight, _resizeDrag.SecondWeight, delta);
        e.Handled = true;
    }

    private void TableView_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (_resizeDrag == null)
            return;

        // A press and release that never passed the threshold counts as a click on the cell under
        // the pointer.
        bool shouldSelectCell = !_resizeDrag.IsActive;
        var point = e.GetPosition(this);
        var modifiers = e.KeyModifiers;
        // Passing the event args lets EndResizeDrag release the pointer capture.
        EndResizeDrag(e);
        e.Handled = true;

        if (shouldSelectCell)
            SelectCellAt(point, modifiers);
    }

    private void TableView_PointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        // Clears the drag if capture is taken away, so later moves no longer resize.
        EndResizeDrag();
    }

    private void EndResizeDrag(PointerEventArgs? e = null)
    {
        if (_resizeDrag == null)
            return;

        e?.Pointer.Capture(null);
        _resizeDrag = null;
    }

    /// <summary>
    /// Applies the click action to the first cell containing the point. If no cell contains it, or
    /// ResolveClick returns None or SelectTable, the table selects itself instead.
    /// </summary>
    private void SelectCellAt(Point point, KeyModifiers modifiers)
    {
        if (DataContext is not TableViewModel vm)
            return;

        foreach (var item in _cells)
        {
            if (item.Value.TranslatePoint(new Point(), this) is not Point position)
                continue;
            if (item.Key is not TableCellViewModel cellViewModel)
                continue;

            Rect bounds = new Rect(position, item.Value.Bounds.Size);
            if (!bounds.Contains(point))
                continue;

            var action = TablePointerInteraction.ResolveClick(
                modifiers.HasFlag(KeyModifiers.Control),
                editRequested: false,
                vm.SelectedCells.Count);
            if (action is TablePointerAction.None or TablePointerAction.SelectTable)
                break;

            cellViewModel.ApplyPointerAction(action);
            return;
        }

        vm.SelectSelf();
    }

    /// <summary>
    /// A missing owner document passes 0 for both scales to ResolveVisualScale.
    /// </summary>
    private static double GetVisualScale(TableViewModel vm) =>
        TableResizeHit.ResolveVisualScale(vm.OwnerDocument?.ActualScale ?? 0, vm.OwnerDocument?.LayoutScale ?? 0);

    /// <summary>
    /// BoundaryIndex names the second of the two neighbouring tracks, so index minus one is the
    /// first. It is always at least 1 by construction.
    /// </summary>
    private static (double FirstWeight, double SecondWeight) GetAdjacentWeights(TableViewModel vm, ResizeHandleView handle)
    {
        return handle.IsVertical
            ? (vm.Columns[handle.BoundaryIndex - 1].Model.Width, vm.Columns[handle.BoundaryIndex].Model.Width)
            : (vm.Rows[handle.BoundaryIndex - 1].Model.Height, vm.Rows[handle.BoundaryIndex].Model.Height);
    }

    /// <summary>
    /// Moves the boundary by delta while keeping the pair's total weight, so other rows or columns
    /// are unaffected. Example: weights 1 and 1, length 200, delta 30: minimum length 10, first
    /// length clamp(130, 10, 190) = 130, giving new weights 1.3 and 0.7.
    /// </summary>
    private void ApplyResize(TableViewModel vm, ResizeHandleView handle, double firstWeight, double secondWeight, double delta)
    {
        double weightTotal = firstWeight + secondWeight;
        double length = handle.IsVertical
            ? vm.Width * (vm.OwnerDocument?.LayoutScale ?? 1)
            : vm.Height * (vm.OwnerDocument?.LayoutScale ?? 1);
        if (length <= 0 || weightTotal < MinimumWeight * 2)
            return;

        double minimumLength = MinimumWeight / weightTotal * length;
        // The clamp keeps each side at least MinimumWeight's share of the pair.
        double firstLength = Math.Clamp(firstWeight / weightTotal * length + delta, minimumLength, length - minimumLength);
        double newFirstWeight = firstLength / length * weightTotal;
        double newSecondWeight = weightTotal - newFirstWeight;
        if (handle.IsVertical)
        {
            vm.Columns[handle.BoundaryIndex - 1].Width = new GridLength(newFirstWeight, GridUnitType.Star);
            vm.Columns[handle.BoundaryIndex].Width = new GridLength(newSecondWeight, GridUnitType.Star);
        }
        else
        {
            vm.Rows[handle.BoundaryIndex - 1].Height = new GridLength(newFirstWeight, GridUnitType.Star);
            vm.Rows[handle.BoundaryIndex].Height = new GridLength(newSecondWeight, GridUnitType.Star);
        }

        // An explicit Render shows the change immediately, whatever notifications the view model
        // raises.
        Render();
    }

    /// <summary>
    /// Every cell must lie within the row and column counts, with spans below 1 counted as 1.
    /// Example: with 3 rows, a cell at Row 2 with RowSpan 2 ends at 4 and fails the check.
    /// </summary>
    private static bool HasValidCellBounds(TableViewModel vm)
    {
        int maxRow = vm.Rows.Count;
        int maxColumn = vm.Columns.Count;
        return vm.Cells.All(cell =>
            cell.Row >= 0
            && cell.Column >= 0
            && cell.Row + Math.Max(1, cell.RowSpan) <= maxRow
            && cell.Column + Math.Max(1, cell.ColumnSpan) <= maxColumn);
    }

    private void AttachViewModelHandlers()
    {
        if (_subscribedViewModel != null || DataContext is not TableViewModel vm)
            return;

        _subscribedViewModel = vm;
        vm.EditBegin += Vm_EditBegin;
        vm.PropertyChanged += ViewModel_PropertyChanged;
        // Document-level events reach this view through vm.Parent. Detach uses the stored view
        // model, so the same objects are unhooked even if DataContext has changed since.
        vm.Parent.LayoutScaleChanged += Parent_LayoutScaleChanged;
        vm.Parent.PropertyChanged += Document_PropertyChanged;
    }

    private void DetachViewModelHandlers()
    {
        if (_subscribedViewModel == null)
            return;

        _subscribedViewModel.EditBegin -= Vm_EditBegin;
        _subscribedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        _subscribedViewModel.Parent.LayoutScaleChanged -= Parent_LayoutScaleChanged;
        _subscribedViewModel.Parent.PropertyChanged -= Document_PropertyChanged;
        _subscribedViewModel = null;
    }

    private void Parent_LayoutScaleChanged(object? sender, EventArgs e)
    {
        Render();
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any view model property change re-renders; structural changes still depend on the
        // collection handlers to rebuild.
        Render();
    }

    private void Document_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only changes to ActualScale or Scale move anything here, because handle width and drag
        // threshold depend on scale.
        if (e.PropertyName is "ActualScale" or "Scale")
            Render();
    }

    private void AttachCollectionChangedHandlers()
    {
        SubscribeCollection(ref _subscribedCells, Cells);
        SubscribeCollection(ref _subscribedRows, Rows);
        SubscribeCollection(ref _subscribedColumns, Columns);

        // Old item hooks are all removed before rehooking, so no item is hooked twice and removed
        // items stop triggering renders.
        foreach (var item in _structureItems)
            item.PropertyChanged -= StructureItem_PropertyChanged;
        _structureItems.Clear();
        // Only items that implement INotifyPropertyChanged are tracked.
        SubscribeStructureItems(Rows as IEnumerable);
        SubscribeStructureItems(Columns as IEnumerable);
    }

    private void DetachCollectionChangedHandlers()
    {
        // Passing null unhooks each collection and clears the stored reference.
        SubscribeCollection(ref _subscribedCells, null);
        SubscribeCollection(ref _subscribedRows, null);
        SubscribeCollection(ref _subscribedColumns, null);
        foreach (var item in _structureItems)
            item.PropertyChanged -= StructureItem_PropertyChanged;
        _structureItems.Clear();
    }

    /// <summary>
    /// Moves the CollectionChanged hook from the stored collection to the new one and updates the
    /// stored reference in the same step.
    /// </summary>
    private void SubscribeCollection(ref INotifyCollectionChanged? current, INotifyCollectionChanged? collection)
    {
        if (ReferenceEquals(current, collection))
            return;
        if (current != null)
            current.CollectionChanged -= Structure_CollectionChanged;
        current = collection;
        if (current != null)
            current.CollectionChanged += Structure_CollectionChanged;
    }

    private void SubscribeStructureItems(IEnumerable? items)
    {
        if (items == null)
            return;

        foreach (var item in items.OfType<INotifyPropertyChanged>())
        {
            item.PropertyChanged += StructureItem_PropertyChanged;
            _structureItems.Add(item);
        }
    }

    private void Structure_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Adding or removing cells, rows or columns changes counts, so the view is rebuilt rather
        // than just re-rendered.
        Initialize();
    }

    private void StructureItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Property changes on row or column items, such as weights, keep the structure, so only
        // positions are recomputed.
        Render();
    }

    /// <summary>
    /// Invisible hit area over an interior line. LayoutLineIndex is only valid while layout.Lines
    /// keeps the count it had when the handle was created; Render rebuilds when that count changes.
    /// </summary>
    private sealed class ResizeHandleView : Border
    {
        public bool IsVertical { get; }
        public int BoundaryIndex { get; }
        public int LayoutLineIndex { get; }

        public ResizeHandleView(bool isVertical, int boundaryIndex, int layoutLineIndex)
        {
            IsVertical = isVertical;
            BoundaryIndex = boundaryIndex;
            LayoutLineIndex = layoutLineIndex;
        }
    }

    /// <summary>
    /// State for one press on a handle. IsActive turns true once the move threshold is passed, and
    /// it decides on release whether a resize or a click happened.
    /// </summary>
    private sealed record ResizeDrag(
        ResizeHandleView Handle,
        Point StartPoint,
        double FirstWeight,
        double SecondWeight)
    {
        public bool IsActive { get; set; }
    }
}
