/*
 * Shows a drag indicator for a list item. ShowAdorner opens a bordered box the size of the item in
 * a popup at the pointer, UpdatePosition moves it, and HideAdorner closes it. The popup field
 * carries state between these calls. CreateDragPreviewAsync separately renders any control to a
 * bitmap.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using System.Threading.Tasks;

namespace norlenex.Editor.Controls;

public class DragAdornerOverlay : Canvas
{
    private Control? _adornerContent;
    /// <summary>
    /// Non-null only between ShowAdorner and HideAdorner, which is why UpdatePosition checks it.
    /// </summary>
    private Popup? _popup;
    private TopLevel? _topLevel;

    public void ShowAdorner(ListBoxItem targetItem, IBrush borderBrush, Point offset)
    {
        _adornerContent = CreateAdornerContent(targetItem, borderBrush);

        // 获取 TargetItem 所在的 TopLevel（窗口）
        _topLevel = TopLevel.GetTopLevel(targetItem);

        // 创建一个 Popup 并添加 AdornerContent
        _popup = new Popup
        {
            Child = _adornerContent,
            PlacementTarget = targetItem,
            Placement = PlacementMode.Pointer,
            IsLightDismissEnabled = false,
            WindowManagerAddShadowHint = false,
            OverlayDismissEventPassThrough = true,
        };

        // 设置偏移量
        _popup.HorizontalOffset = offset.X;
        // With pointer placement these offsets are relative to the pointer, e.g. (10, 5) puts the
        // box 10 right of and 5 below it.
        _popup.VerticalOffset = offset.Y;

        // Light dismiss is off, so the popup stays open until HideAdorner closes it.
        _popup.Open();
    }

    /// <summary>
    /// The box copies the item's current Bounds, so an item not yet laid out gives a zero-size box;
    /// it does not take pointer hits.
    /// </summary>
    private Control CreateAdornerContent(ListBoxItem sourceItem, IBrush borderBrush)
    {
        // 创建一个边框来突出显示拖动调整的覆盖
        var border = new Border()
        {
            Background = Brushes.Transparent,
            BorderBrush = borderBrush,
            BorderThickness = new Thickness(2),
            Width = sourceItem.Bounds.Width,
            Height = sourceItem.Bounds.Height,
            Opacity = 0.8,
            IsHitTestVisible = false,
            CornerRadius = new CornerRadius(4)
        };

        // 添加一个文本块来显示当前被拖动的项目
        if (sourceItem.Content is Control content)
        {
            // The fixed caption appears only when the item's Content is itself a Control; for
            // plain data content the border stays empty.
            border.Child = new TextBlock
            {
                Text = "Dragging Item",
                Margin = new Thickness(5),
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        return border;
    }

    public async Task<Bitmap?> CreateDragPreviewAsync(Control control)
    {
        // 确保控件已测量和排列
        if (!control.IsArrangeValid)
        {
            // Lays out with unlimited space at the origin so Bounds holds the control's natural
            // size before it is read.
            control.Measure(Size.Infinity);
            control.Arrange(new Rect(control.DesiredSize));
        }

        // 使用控件的实际大小创建渲染目标
        var size = control.Bounds;
        // A control with no area yields null instead of an empty bitmap.
        if (size.Width <= 0 || size.Height <= 0)
            return null;

        // Casting truncates, e.g. bounds 120.7 by 30.4 give a 120 by 30 bitmap; at 96 DPI one
        // pixel is one layout unit.
        var pixelSize = new PixelSize((int)size.Width, (int)size.Height);
        var dpi = new Vector(96, 96);

        var renderTarget = new RenderTargetBitmap(pixelSize, dpi);

        // 渲染控件
        renderTarget.Render(control);
        return renderTarget;
    }

    public void UpdatePosition(Point position)
    {
        if (_popup != null)
        {
            // Replaces the offsets given to ShowAdorner rather than adding to them.
            _popup.HorizontalOffset = position.X;
            _popup.VerticalOffset = position.Y;
        }
    }

    public void HideAdorner()
    {
        // Clearing the fields makes a later UpdatePosition a no-op.
        _popup?.Close();
        _popup = null;
        _adornerContent = null;
    }
}
