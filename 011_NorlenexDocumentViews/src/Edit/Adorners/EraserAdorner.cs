/*
 * Hosts an EraserView inside a Canvas laid over a target control and moves it to follow a point.
 * The constructor stores the target, builds the view and registers it through AddVisualChild,
 * which keeps a private list of visuals in step with the Canvas Children. Measure sizes every
 * listed child to the target's desired size, and Arrange places each child over the target's
 * bounds in this canvas's coordinates. UpdateEraserPosition resizes the view into a square and
 * offsets it through a render transform. Measure and Arrange are declared with new, so a caller
 * holding a Layoutable or Control reference reaches the base versions instead.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Collections.Generic;

namespace Norlenex.Document.Views.Edit.Adorners;

/// <summary>
/// 橡皮擦Adorner，用于创建和管理EraserView
/// </summary>
public class EraserAdorner : Canvas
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
            // Assigning the same instance is ignored, so UpdateAdornedElement runs only on an
            // actual change.
            if (_adornedElement != value)
            {
                _adornedElement = value;
                UpdateAdornedElement();
            }
        }
    }

    /// <summary>
    /// 橡皮擦视图
    /// </summary>
    public EraserView EraserView { get; private set; }

    /// <summary>
    /// 可视子元素列表
    /// </summary>
    private readonly List<Visual> _visualChildren = [];

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="adornedElement">被装饰的元素</param>
    public EraserAdorner(Control adornedElement)
    {
        _adornedElement = adornedElement;

        CreateEraserView();
    }

    /// <summary>
    /// 创建橡皮擦视图
    /// </summary>
    private void CreateEraserView()
    {
        EraserView = new EraserView();

        // The data context is copied once, here. A later change of the target's DataContext is not
        // passed on to the view, and neither is one the target only gets after construction.
        if (_adornedElement?.DataContext != null)
        {
            EraserView.DataContext = _adornedElement.DataContext;
        }

        AddVisualChild(EraserView);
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
        // The list accepts the same visual twice, but Children gets each control only once.
        // RemoveVisualChild relies on this and keeps the control in Children until its last list
        // entry is gone.
        _visualChildren.Add(visual);
        if (visual is Control control && !Children.Contains(control))
        {
            Children.Add(control);
        }
        // Listeners are told of every add, duplicates included.
        VisualChildrenChanged?.Invoke(this, EventArgs.Empty);
        InvalidateVisual();
    }

    /// <summary>
    /// 移除指定可视子元素
    /// </summary>
    public bool RemoveVisualChild(Visual visual)
    {
        var result = _visualChildren.Remove(visual);
        // Example: a visual added twice and removed once stays in Children, because one list entry
        // remains.
        if (visual is Control control && !_visualChildren.Contains(visual))
        {
            Children.Remove(control);
        }
        // The event and redraw happen only when the visual was actually in the list; an unknown
        // visual just returns false.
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
        // The target's desired size is used and availableSize is ignored, so children are measured
        // to match the target; with no target the result is 0×0.
        if (_adornedElement == null)
        {
            return new Size(0, 0);
        }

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

        // TransformToVisual returns null when the target and this canvas share no visual ancestor;
        // the children then keep their previous arrangement.
        var topLeftT = _adornedElement.TransformToVisual(this);
        if (topLeftT == null)
        {
            return;
        }

        var bounds = new Rect(_adornedElement.Bounds.Size);
        // TransformToAABB maps the target's local rectangle into this canvas and takes the
        // axis-aligned box around it, so a rotated target yields a larger enclosing rectangle.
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
    /// 更新橡皮擦位置
    /// </summary>
    public void UpdateEraserPosition(Point position, double eraserSize = 20)
    {
        if (EraserView == null)
        {
            return;
        }

        // The view becomes an eraserSize square. The translation shifts its top-left corner by
        // half the size, which centres the square on position: for position (100, 80) and size 20
        // the offset is (90, 70).
        EraserView.Width = eraserSize;
        EraserView.Height = eraserSize;

        var transform = new TranslateTransform(position.X - eraserSize / 2, position.Y - eraserSize / 2);
        EraserView.RenderTransform = transform;
    }
}
