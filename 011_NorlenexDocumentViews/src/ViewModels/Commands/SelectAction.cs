/*
 * Implements selection in the document editor. Clicking an element selects it, and Ctrl toggles
 * it. Pressing on empty canvas starts a marquee, which selects every element whose rectangle or
 * mirror rectangle meets the dragged area. Start hooks the canvas press, OnStart and OnExit hook
 * and unhook each element and mirror container, and Exit removes the canvas handlers. A marquee
 * press captures the pointer and attaches move and release handlers. The rectangle view appears
 * only after the pointer has moved 5 units, and a release, or a move with the button already up,
 * removes it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.ViewModels.Tables;
using norlenex.Util.TableLayout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.Document.Views.ViewModels.Commands;

public class SelectAction : EditAction
{
    /// <summary>
    /// Static, so it is shared by every SelectAction instance. It holds the press point in
    /// ItemsPanel coordinates.
    /// </summary>
    private static Point _mouseDownPoint;
    /// <summary>
    /// Distance in ItemsPanel units that the pointer must travel before a press on the background
    /// becomes a marquee.
    /// </summary>
    private const double MinStartRectSelectLength = 5;
    private RectSelectionView _selectionView;
    private bool _isMarqueeSelecting;
    private List<DocumentElementEditContainer> _marqueeItemViews;

    public SelectAction(DocumentEditor documentEditor) : base(documentEditor)
    {
        IsExitByRightClick = false;
    }

    public override void Start()
    {
        base.Start();
        // Removing before adding keeps a single subscription when Start runs more than once.
        Editor.LayoutCanvas.PointerPressed -=
            DocumentElementsEditPanel_MouseLeftButtonDown;
        Editor.LayoutCanvas.PointerPressed +=
            DocumentElementsEditPanel_MouseLeftButtonDown;
    }

    /// <summary>
    /// Either list may be null. Mirror views get the same handlers as element containers, so
    /// clicking a mirror selects too.
    /// </summary>
    protected override void OnStart(List<DocumentElementEditContainer> items,List<ElementMirrorEditView> mirrorItems)
    {
        var combinedItems = new List<DocumentElementEditContainerBase>();
        if (items!=null)
        {
            combinedItems.AddRange(items);
        }
        if (mirrorItems!=null)
        {
            combinedItems.AddRange(mirrorItems);
        }

        foreach (DocumentElementEditContainerBase item in combinedItems)
        {
            item.PointerPressed -=
                ItemContainer_PointerPressed;
            item.PointerPressed +=
                ItemContainer_PointerPressed;

            item.AdornerMouseLeftButtonDown -= ItemContainer_MouseLeftButtonDown;
            item.AdornerMouseLeftButtonDown += ItemContainer_MouseLeftButtonDown;

            item.IsSelectMode = true;
        }
        base.OnStart(items, mirrorItems);
    }

    protected override void OnExit(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
    {
        var combinedItems = new List<DocumentElementEditContainerBase>();
        if (items != null)
        {
            combinedItems.AddRange(items);
        }
        if (mirrorItems != null)
        {
            combinedItems.AddRange(mirrorItems);
        }
        foreach (DocumentElementEditContainerBase item in combinedItems)
        {
            item.PointerPressed -=
                ItemContainer_PointerPressed;
            item.AdornerMouseLeftButtonDown -= ItemContainer_MouseLeftButtonDown;
            item.IsSelectMode = false;
        }
        base.OnExit(items, mirrorItems);
    }

    /// <summary>
    /// Also drops the move and release handlers of an unfinished marquee, so none of them stays
    /// attached after the action ends.
    /// </summary>
    public override void Exit()
    {
        CleanupMarqueeHandlers();
        Editor.LayoutCanvas.PointerPressed -=
            DocumentElementsEditPanel_MouseLeftButtonDown;
        base.Exit();
    }

    private void ItemContainer_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        var props = e.GetCurrentPoint(sender as Control).Properties;
        // Right presses go through the same logic as left presses, so a right-click on an
        // unselected element selects it before any menu shows.
        switch (props.PointerUpdateKind)
        {
            case PointerUpdateKind.LeftButtonPressed:
            case PointerUpdateKind.RightButtonPressed:
                ItemContainer_MouseLeftButtonDown(sender, e);
                return;
            default:
                return;
        }
    }

    private void ItemContainer_MouseLeftButtonDown(object sender, PointerEventArgs e)
    {
        if (e.Source is Control sourceControl)
        {
            // Inside a table, TablePointerInteraction decides from the selected cell count and
            // double-click whether the press counts as an element click. If it doesn't, the event
            // is left unhandled for the table.
            if (sourceControl.DataContext is TableCellViewModel cell)
            {
                var isDoubleClick = e is PointerPressedEventArgs { ClickCount: >= 2 };
                if (!TablePointerInteraction.ShouldHandleAsElementClick(cell.Parent.SelectedCells.Count, isDoubleClick))
                {
                    return;
                }
            }

        }

        if (sender is not DocumentElementEditContainerBase edit)
        {
            return;
        }

        if ((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control)
        {
            //ctrl状态，则切换
            edit.IsSelected = !edit.IsSelected;
        }
        else
        {
            //如果已经被选中则不需要清楚
            if (edit.IsSelected)
            {
                // An already selected element keeps the current multi-selection, so a press on it
                // doesn't collapse a group. A table selects itself again.
                if (edit.DataContext is TableViewModel table)
                {
                    table.SelectSelf();
                }

                FocusEditor();
                return;
            }

            // A plain click clears every item view first, so only the clicked element ends up
            // selected.
            foreach (DocumentElementEditContainer container in GetItemViews())
            {
                container.IsSelected = false;
            }

            if (edit.DataContext is DocumentElementViewModel documentElement)
            {
                documentElement.SelectSelf();
            }

        }

        e.Handled = true;
        FocusEditor();
    }

    private void FocusEditor()
    {
        if (Editor.Focusable)
        {
            Editor.Focus();
        }
    }

    private void DocumentElementsEditPanel_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
    {
        // Presses already handled by an element container never start a marquee.
        if (e.Handled)
        {
            return;
        }
        var props = e.GetCurrentPoint(Editor.LayoutCanvas).Properties;
        if (props.PointerUpdateKind != PointerUpdateKind.LeftButtonPressed)
        {
            return;
        }

        if (!IsBackgroundHit(e))
        {
            return;
        }

        FocusEditor();
        if ((e.KeyModifiers & KeyModifiers.Control) != KeyModifiers.Control)
        {
            //如果不是ctrl状态，则取消所有选择先
            foreach (DocumentElementEditContainer container in GetItemViews())
            {
                container.IsSelected = false;
            }
        }

        //基本判断为矩形选择框
        e.Pointer.Capture(Editor.LayoutCanvas);
        // The capture on the line above keeps move and release events coming to the canvas even
        // when the pointer leaves it. The start point uses the same coordinate space as the later
        // moves and the selection rectangle.
        _mouseDownPoint = e.GetPosition(Editor.ItemsPanel);
        _isMarqueeSelecting = true;
        Editor.LayoutCanvas.PointerMoved -=
            DocumentElementsEditPanel_MouseMove;
        Editor.LayoutCanvas.PointerMoved +=
            DocumentElementsEditPanel_MouseMove;
        Editor.LayoutCanvas.PointerReleased -=
            DocumentElementsEditPanel_MouseLeftButtonUp;
        Editor.LayoutCanvas.PointerReleased +=
            DocumentElementsEditPanel_MouseLeftButtonUp;
    }

    private void DocumentElementsEditPanel_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
    {
        OnMouseUp(e);
    }

    /// <summary>
    /// Ends a marquee: releases the capture, detaches the move and release handlers, removes the
    /// rectangle view and clears the snapshot. It is safe to call when no rectangle was shown.
    /// </summary>
    private void OnMouseUp(PointerEventArgs e)
    {
        e.Pointer.Capture(null);
        CleanupMarqueeHandlers();
        RemoveRectSelectionAdorner();
        _isMarqueeSelecting = false;
        _marqueeItemViews = null;
    }

    private void CleanupMarqueeHandlers()
    {
        Editor.LayoutCanvas.PointerMoved -=
            DocumentElementsEditPanel_MouseMove;
        Editor.LayoutCanvas.PointerReleased -=
            DocumentElementsEditPanel_MouseLeftButtonUp;
    }
  
    private void RemoveRectSelectionAdorner()
    {
        if (_selectionView == null)
        {
            return;
        }

        _selectionView.SelectedRectChanged -= SelectionView_SelectedRectChanged;
        Editor.ItemsPanel.Children.Remove(_selectionView);

        _selectionView = null;
    }

    private void DocumentElementsEditPanel_MouseMove(object sender, PointerEventArgs e)
    {
        if (!_isMarqueeSelecting)
        {
            return;
        }
        var props = e.GetCurrentPoint(Editor.LayoutCanvas);
        // A missing button here means the release never arrived, so the marquee is ended the same
        // way as on release.
        if (!props.Properties.IsLeftButtonPressed)
        {
            OnMouseUp(e);
            return;
        }
        //显示选择框
        var currentPoint = e.GetPosition(Editor.ItemsPanel);
        // Example: a press at (10,10) and a move to (13,13) give a distance of about 4.24, so
        // there is no rectangle yet. A move to (14,14) gives about 5.66 and creates one.
        if (_selectionView == null)
        {
            //判断是否达到了触发的距离
            if (((Vector)(currentPoint - _mouseDownPoint)).Length < MinStartRectSelectLength)
            {
                //如果没有达到最小的启动矩形选择条件则。判断为拖动图形
                return;
            }

            _selectionView = new RectSelectionView(_mouseDownPoint, currentPoint)
                                { DataContext = Editor.ItemsPanel.DataContext };
           
            // The view covers the whole ItemsPanel above everything else but takes no hits, so
            // pointer input still reaches the canvas.
            _selectionView.IsHitTestVisible = false;
            _selectionView.ClipToBounds = false;
            _selectionView.Width = Editor.ItemsPanel.Bounds.Width;
            _selectionView.Height = Editor.ItemsPanel.Bounds.Height;
            _selectionView.ZIndex = int.MaxValue;

            Canvas.SetLeft(_selectionView,0);
            Canvas.SetTop(_selectionView,0);

            _selectionView.SelectedRectChanged += SelectionView_SelectedRectChanged;
            Editor.ItemsPanel.Children.Add(_selectionView);
            // Item views are captured once per marquee. The handler is called directly so the
            // selection matches the very first rectangle.
            _marqueeItemViews = GetItemViews();
            SelectionView_SelectedRectChanged(
                _selectionView,
                _selectionView.SelectedRect);
            return;
        }

        //更新位置
        _selectionView.UpdateSelectedRect(currentPoint);
       
    }

    /// <summary>
    ///     选择区域发生改变事件
    /// </summary>    
    private void SelectionView_SelectedRectChanged(object sender, Rect newRect)
    {
        // Every item in the snapshot is set to whether it meets the rectangle, so after a marquee
        // the selection equals exactly the set the rectangle touches.
        foreach (DocumentElementEditContainer container in _marqueeItemViews ?? (_marqueeItemViews = GetItemViews()))
        {
            if (container.DataContext is DocumentElementViewModel documentElement)
            {
                // The mirror rectangle is tested only when the element itself misses, so touching
                // either copy selects the element.
                bool intersects = documentElement.ActualRect.Intersects(newRect);
                if (!intersects && documentElement.HasElementMirror)
                {
                    intersects = documentElement.ElementMirrorRect.Intersects(newRect);
                }
                // The value is written only when it differs, which avoids setting IsSelected again
                // on elements that are unchanged.
                if (container.IsSelected != intersects)
                {
                    container.IsSelected = intersects;
                }
            }
        }
    }

    /// <summary>
    ///     判断仅仅命中背景容器，而不是里面的图形图像之类的
    /// </summary>
    private bool IsBackgroundHit(PointerEventArgs e)
    {
        // First check: hit-test at the pointer. If any element container lies between the hit
        // visual and ItemsPanel, the press is on an element.
        var point = e.GetPosition(Editor.ItemsPanel);
        //获取命中的元素
        Visual hitVisual = Editor.ItemsPanel.InputHitTest(point) as Visual;
        if (hitVisual != null)
        {
            //过滤里面的图片文字之类的
            for (Visual visual = hitVisual; visual != null; visual = visual.GetVisualParent())
            {
                if (visual is DocumentElementEditContainerBase)
                {
                    return false;
                }

                if (visual == Editor.ItemsPanel)
                {
                    break;
                }
            }
        }

        // A press straight on one of the three editor surfaces is background.
        object source = e.Source;
        if (source == Editor.LayoutCanvas || source == Editor.ItemsPanel || source == Editor.EditGrid)
        {
            return true;
        }

        Visual sourceVisual = source as Visual;
        if (sourceVisual == null)
        {
            return false;
        }

        //1.判断是否点击了编辑内容容器，如果是则不是背景
        for (Visual visual = sourceVisual; visual != null; visual = visual.GetVisualParent())
        {
            // Second check: a source anywhere inside an element container is not background, even
            // when the hit test found nothing.
            if (visual is DocumentElementEditContainerBase)
            {
                return false;
            }
        }

        //2.判断是否位于 LayoutCanvas,ItemsPanel,EditGrid 之内
        for (Visual visual = sourceVisual; visual != null; visual = visual.GetVisualParent())
        {
            if (visual == Editor.LayoutCanvas || visual == Editor.ItemsPanel || visual == Editor.EditGrid)
            {
                return true;
            }
        }

        // Sources outside the canvas, the items panel and the edit grid never count as background.
        return false;
    }
}
