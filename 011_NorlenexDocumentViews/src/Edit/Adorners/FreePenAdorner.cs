/*
 * Lays a FreePenAdornerView over a target control and hands the view the target's
 * DocumentViewModel. It is built like the eraser adorner: a private visual list mirrored into the
 * Canvas Children, Measure and Arrange that fit every listed child to the target, and a method
 * that resizes the view into a square centred on a point. The view is built and registered during
 * construction, so it exists before any layout call.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Norlenex.Document.Views.ViewModels;
using System;
using System.Collections.Generic;

namespace Norlenex.Document.Views.Edit.Adorners;

/// <summary>
/// 手绘Adorner，用于创建和管理FreePenAdornerView
/// </summary>
public class FreePenAdorner : Canvas
{
    private Control _adornedElement;

    /// <summary>
    /// 被装饰的元素
    /// </summary>
    public Control AdornedElement
    {
        get => _adornedElement;
        set
        {
            // Assigning the same instance is ignored, so UpdateAdornedElement runs only on a real
            // change.
            if (_adornedElement != value)
            {
                _adornedElement = value;
                UpdateAdornedElement();
            }
        }
    }

    /// <summary>
    /// 可视子元素列表
    /// </summary>
    private readonly List<Visual> _visualChildren = [];

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="adornedElement">被装饰的元素</param>
    public FreePenAdorner(Control adornedElement)
    {
        _adornedElement = adornedElement;

        // CreateEraserView reads _adornedElement.DataContext without a null check, so constructing
        // with a null element throws NullReferenceException.
        CreateEraserView();
    }

    /// <summary>
    /// 手绘视图
    /// </summary>
    public FreePenAdornerView View { get; private set; }

    /// <summary>
    /// 创建手绘视图
    /// </summary>
    private void CreateEraserView()
    {
        // The as cast passes null to the view when the DataContext is missing or is not a
        // DocumentViewModel.
        View = new FreePenAdornerView(_adornedElement.DataContext as DocumentViewModel);

        AddVisualChild(View);
    }

    /// <summary>
    /// 更新被装饰元素
    /// </summary>
    private void UpdateAdornedElement()
    {
    }

    /// <summary>
    /// 获取子元素数量
    /// </summary>
    public int VisualChildrenCount => _visualChildren.Count;

    /// <summary>
    /// 获取指定索引的可视子元素
    /// </summary>
    public Visual GetVisualChild(int index) => _visualChildren[index];

    /// <summary>
    /// 添加可视子元素
    /// </summary>
    public void AddVisualChild(Visual visual)
    {
        _visualChildren.Add(visual);
        // Every add is recorded in the list, but Children receives each control only once, even
        // when the same visual is added repeatedly.
        if (visual is Control control && !Children.Contains(control))
        {
            Children.Add(control);
        }
        VisualChildrenChanged?.Invoke(this, EventArgs.Empty);
        InvalidateVisual();
    }

    /// <summary>
    /// 移除指定可视子元素
    /// </summary>
    public bool RemoveVisualChild(Visual visual)
    {
        var result = _visualChildren.Remove(visual);
        // The control leaves Children only once no entry for it remains in the list, so duplicates
        // added earlier keep it visible.
        if (visual is Control control && !_visualChildren.Contains(visual))
        {
            Children.Remove(control);
        }
        // An unknown visual returns false without raising the event or redrawing.
        if (result)
        {
            VisualChildrenChanged?.Invoke(this, EventArgs.Empty);
            InvalidateVisual();
        }

        return result;
    }

    /// <summary>
    /// 可视子元素改变事件
    /// </summary>
    public event EventHandler VisualChildrenChanged;

    /// <summary>
    /// 测量元素大小
    /// </summary>
    public new Size Measure(Size availableSize)
    {
        if (_adornedElement == null)
        {
            return new Size(0, 0);
        }

        // Children are measured to the target's desired size, and that size is returned regardless
        // of availableSize; with no target the result is 0×0.
        var size = _adornedElement.DesiredSize;

        foreach (var child in _visualChildren)
        {
            if (child is Control control)
            {
                control.Measure(size);
            }
        }

        return size;
    }

    /// <summary>
    /// 排列元素
    /// </summary>
    public new void Arrange(Rect finalRect)
    {
        if (_adornedElement == null)
        {
            return;
        }

        // A null transform means the target and this canvas share no visual ancestor, and
        // arranging is skipped.
        var topLeftT = _adornedElement.TransformToVisual(this);
        if (topLeftT == null)
        {
            return;
        }

        var bounds = new Rect(_adornedElement.Bounds.Size);
        // The target's local bounds are mapped into this canvas and enclosed in an axis-aligned
        // box; that box is the rectangle every child is arranged into.
        var adornerRect = bounds.TransformToAABB(topLeftT.Value);

        foreach (var child in _visualChildren)
        {
            if (child is Control control)
            {
                control.Arrange(adornerRect);
            }
        }
    }

    /// <summary>
    /// 更新视图位置
    /// </summary>
    public void UpdateEraserPosition(Point position, double eraserSize = 20)
    {
        if (View == null)
        {
            return;
        }

        // The view becomes an eraserSize square whose top-left corner is shifted back by half the
        // size. For example, the default size 20 at (50, 50) gives a translation of (40, 40).
        View.Width = eraserSize;
        View.Height = eraserSize;

        var transform = new TranslateTransform(position.X - eraserSize / 2, position.Y - eraserSize / 2);
        View.RenderTransform = transform;
    }
}
