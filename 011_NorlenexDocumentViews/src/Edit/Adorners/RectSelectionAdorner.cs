/*
 * Overlays a RectSelectionView on a target control and keeps the overlay matched to the target's
 * size and position. The overlay does not arrange itself into the target's bounds. It sizes itself
 * to the target, sits at the canvas origin, and uses the target-to-parent transform matrix as its
 * RenderTransform. It listens to the target's LayoutUpdated while it is in the visual tree and
 * resyncs on each update. It stops listening when it leaves the tree or when AdornedElement is
 * switched to another target.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using System;

namespace Norlenex.Document.Views.Edit.Adorners;

/// <summary>
/// 矩形框选辅助绘图类，相对于被选中的元素，绘制选区投影背景
/// </summary>
public class RectSelectionAdorner : Canvas
{
    /// <summary>
    /// 被装饰的元素
    /// </summary>
    private Control _adornedElement;

    /// <summary>
    /// 被装饰的元素
    /// </summary>
    public Control AdornedElement
    {
        get => _adornedElement;
        set
        {
            // Reassigning the same target does nothing. Otherwise the handler moves from the old
            // target to the new one before the first sync.
            if (_adornedElement == value)
            {
                return;
            }

            DetachAdornedElement();
            _adornedElement = value;
            AttachAdornedElement();
            SyncToAdornedElement();
        }
    }

    /// <summary>
    /// 用于绘制矩形选区的视图
    /// </summary>
    public RectSelectionView SelectionView { get; private set; }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="element">被装饰的元素</param>
    /// <param name="startPoint">起点坐标</param>
    /// <param name="endPoint">结束坐标</param>
    public RectSelectionAdorner(Control element, Point startPoint, Point endPoint)
    {
        _adornedElement = element;

        IsHitTestVisible = false;
        ClipToBounds = false;
        // The origin is the top-left corner rather than Avalonia's default centre, so the matrix
        // applied in SyncToAdornedElement maps the overlay's corner the same way it maps the
        // target's.
        RenderTransformOrigin = new RelativePoint(0, 0, RelativeUnit.Relative);

        // element.DataContext is read here, so a null element throws NullReferenceException; the
        // start and end points go only to the view.
        SelectionView = new RectSelectionView(startPoint, endPoint)
        {
            IsHitTestVisible = false,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            DataContext = element.DataContext,
        };

        Children.Add(SelectionView);

        // The constructor does not subscribe to the target; subscribing starts when the adorner
        // enters the visual tree.
        AttachedToVisualTree += OnAttachedToVisualTree;
        DetachedFromVisualTree += OnDetachedFromVisualTree;
    }

    /// <summary>
    /// 当装饰器被附加到父元素时，将同步装饰器的RenderTransform为与父元素一致
    /// </summary>
    private void OnAttachedToVisualTree(object sender, VisualTreeAttachmentEventArgs e)
    {
        AttachAdornedElement();
        SyncToAdornedElement();
    }

    /// <summary>
    /// 当装饰器被从父元素移除时，解除对被装饰元素的布局更新监听
    /// </summary>
    private void OnDetachedFromVisualTree(object sender, VisualTreeAttachmentEventArgs e)
    {
        DetachAdornedElement();
    }

    /// <summary>
    /// 监听被装饰的元素的布局，确保跟随元素变化
    /// </summary>
    private void AttachAdornedElement()
    {
        if (_adornedElement is null)
        {
            return;
        }

        // Removing before adding keeps exactly one subscription when both the tree attach and the
        // setter call this.
        _adornedElement.LayoutUpdated -= OnAdornedLayoutUpdated;
        _adornedElement.LayoutUpdated += OnAdornedLayoutUpdated;
    }

    /// <summary>
    /// 解除对被装饰元素的布局更新监听
    /// </summary>
    private void DetachAdornedElement()
    {
        if (_adornedElement is null)
        {
            return;
        }

        _adornedElement.LayoutUpdated -= OnAdornedLayoutUpdated;
    }

    /// <summary>
    /// 当被装饰的元素布局更新时，同步装饰器位置和大小
    /// </summary>
    private void OnAdornedLayoutUpdated(object sender, EventArgs e)
    {
        SyncToAdornedElement();
    }

    /// <summary>
    /// 同步装饰器的RenderTransform为与父元素一致
    /// </summary>
    private void SyncToAdornedElement()
    {
        if (_adornedElement is null)
        {
            return;
        }

        // The transform is computed relative to the visual parent, so before attachment this
        // returns without changes.
        var parent = this.GetVisualParent();
        if (parent is null)
        {
            return;
        }

        var topLeftT = _adornedElement.TransformToVisual(parent);
        if (topLeftT is null)
        {
            return;
        }

        // Sizes are floored at 1, so a target not yet laid out, with 0×0 bounds, still gives the
        // overlay a non-zero size.
        var width = Math.Max(_adornedElement.Bounds.Width, 1);
        var height = Math.Max(_adornedElement.Bounds.Height, 1);

        Width = width;
        Height = height;
        SelectionView.Width = width;
        SelectionView.Height = height;
        // Position comes entirely from the render transform, so the canvas offsets are reset to 0
        // to avoid adding a second shift.
        SetLeft(this, 0);
        SetTop(this, 0);

        // 使用父元素的变换矩阵作为 adorner 的 RenderTransform
        RenderTransform = new MatrixTransform(topLeftT.Value);
    }
}
