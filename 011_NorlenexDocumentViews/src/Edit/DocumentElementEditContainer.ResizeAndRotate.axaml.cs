/*
 * Lets a document element on a canvas be resized by eight named edge and corner rectangles and
 * rotated by a thumb. Pressing a resize handle records the element's size and position, taken from
 * the view model when it is the DataContext and from the control otherwise. Pointer moves then
 * rebuild the geometry from that record plus the total pointer offset, and release ends the drag.
 * Rotation records the center and the starting pointer angle on press, and each move writes a
 * wrapped angle to a RotateAngle property found by reflection on the DataContext. Press handlers
 * set the fields that move handlers read, so moves before a press do nothing.
 */
using System;
using System.Reflection;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using Norlenex.Document.Views.ViewModels;
using norlenex.util;

namespace Norlenex.Document.Views.Edit;

public partial class DocumentElementEditContainer : DocumentElementEditContainerBase
{
    /// <summary>
    /// Defaults to true and is combined with the view model's own flag in OnResizeHandleMoved, so
    /// both must allow it before a drag can change height; CanUpdateWidth works the same way for
    /// width.
    /// </summary>
    public static readonly StyledProperty<bool> CanUpdateHeightProperty =
        AvaloniaProperty.Register<DocumentElementEditContainer, bool>(
            nameof(CanUpdateHeight), defaultValue: true);

    public static readonly StyledProperty<bool> CanUpdateWidthProperty =
        AvaloniaProperty.Register<DocumentElementEditContainer, bool>(
            nameof(CanUpdateWidth), defaultValue: true);

    /// <summary>
    /// OnIsEditingChanged is passed as the coercion callback, so it runs whenever a value is set
    /// and its return value is what gets stored.
    /// </summary>
    public static readonly StyledProperty<bool> IsEditingProperty =
        AvaloniaProperty.Register<DocumentElementEditContainer, bool>(
            nameof(IsEditing), defaultValue: false, coerce: OnIsEditingChanged);

    public static readonly StyledProperty<bool> HasEditModeProperty =
        AvaloniaProperty.Register<DocumentElementEditContainer, bool>(
            nameof(HasEditMode), defaultValue: false);

    /// <summary>
    /// Returns at once when IsLocked. Otherwise it adds the drag vector to the thumb's origin in
    /// parent coordinates and measures the angle from startVector to the line from the element's
    /// center to that point. It then sets the RotateTransform pivot to that center. Adding 360
    /// before the modulo turns a result of -30 into 330.
    /// </summary>
    private void OnRotateDelta(object? sender, VectorEventArgs e)
    {
        if (IsLocked) return;

        var thumb = sender as Thumb;
        // Expects the sender to be a Thumb; any other sender throws a NullReferenceException here.
        var location = thumb!.TranslatePoint(new Point(), Parent as Control);
        double x = location!.Value.X + e.Vector.X;
        double y = location.Value.Y + e.Vector.Y;
        
        Point currPoint = new Point(x, y);
        var center = this.TranslatePoint(new Point(Bounds.Width / 2, Bounds.Height / 2),
            Parent as Control);
        var diff = currPoint - center!.Value;
        var angle = (norlenex.util.MathHelper.AngleBetween(startVector, new Vector(diff.X, diff.Y)) + 360) % 360;
        var transform = GetRotateTransform();
        transform.CenterX = center.Value.X;
        transform.CenterY = center.Value.Y;
        // Only startAngle is wrapped before the sum, so the total can reach just under 720, e.g.
        // 350 + 20 = 370.
        transform.Angle = startAngle % 360 + angle;

        System.Diagnostics.Trace.WriteLine($"当前旋转角度: {transform.Angle}");
    }

    /// <summary>
    /// Returns null when RenderTransform is absent or is another transform type, and OnRotateDelta
    /// dereferences the result directly, so a RotateTransform must be in place before rotating.
    /// </summary>
    public RotateTransform GetRotateTransform()
    {
        return RenderTransform as RotateTransform;
    }
    /// <summary>
    /// Initialized once with the type and shared by every instance.
    /// </summary>
    private static readonly Avalonia.Media.Imaging.Bitmap RotateIconBitmap =
        LoadRotateIcon();

    /// <summary>
    /// Handles that are not found are skipped. The direction string is made from the name, so
    /// "ResizeHandleTopLeft" becomes "topleft", which must match the case labels in
    /// OnResizeHandleMoved. Tunnel routing lets each rectangle see the pointer before its
    /// descendants do.
    /// </summary>
    private void SubscribeResizeHandles()
    {
        string[] handles = { "ResizeHandleTopLeft", "ResizeHandleTop", "ResizeHandleTopRight",
                             "ResizeHandleLeft", "ResizeHandleRight",
                             "ResizeHandleBottomLeft", "ResizeHandleBottom", "ResizeHandleBottomRight" };
        foreach (var name in handles)
        {
            var rect = this.FindControl<Rectangle>(name);
            if (rect == null) continue;
            rect.AddHandler(Rectangle.PointerPressedEvent, (s, e) => OnResizeHandlePressed(s, e, name.Replace("ResizeHandle", "").ToLower()), RoutingStrategies.Tunnel, false);
            rect.AddHandler(Rectangle.PointerMovedEvent, OnResizeHandleMoved, RoutingStrategies.Tunnel, false);
            rect.AddHandler(Rectangle.PointerReleasedEvent, OnResizeHandleReleased, RoutingStrategies.Tunnel, false);
        }
    }

    /// <summary>
    /// Snapshots the starting geometry, which the move handler uses as a fixed base. Each move
    /// computes from the total offset since the press, not from the previous move, so small errors
    /// don't add up. OnResizeStart is paired with OnResizeCompleted on release.
    /// </summary>
    private void OnResizeHandlePressed(object? sender, PointerPressedEventArgs e, string direction)
    {
        _isResizing = true;
        _resizeDirection = direction;
        // 优先用 ViewModel 的 Width/Height/Left/Top
        var vm = this.DataContext as DocumentElementViewModel;
        _originalWidth = vm?.Width ?? this.Width;
        _originalHeight = vm?.Height ?? this.Height;
        _originalLeft = vm?.Left ?? Canvas.GetLeft(this);
        _originalTop = vm?.Top ?? Canvas.GetTop(this);
        // The whole drag becomes one undo step (recorded on release).
        vm?.OnResizeStart();
        var parent = this.Parent as Visual;
        // Positions are taken relative to the parent because the element itself moves during a
        // left or top drag; measuring against it would shift the reference point under the
        // pointer.
        _resizeStartPoint = parent != null ? e.GetPosition(parent) : e.GetPosition(this.ResizeGrid);
        if (sender is IInputElement input)
            e.Pointer.Capture(input);
        e.Handled = true;
    }

    /// <summary>
    /// Left or top handles move the origin by the offset and shrink the size by the same amount, so
    /// the opposite edge stays put. Example: left 100, width 200, dx 30 on "left" gives left 130
    /// and width 170, and the right edge stays at 300.
    /// </summary>
    private void OnResizeHandleMoved(object? sender, PointerEventArgs e)
    {
        if (!_isResizing) return;
        var parent = this.Parent as Visual;
        var pos = parent != null ? e.GetPosition(parent) : e.GetPosition(this.ResizeGrid);
        var dx = pos.X - _resizeStartPoint.X;
        var dy = pos.Y - _resizeStartPoint.Y;
        // 统一拖动逻辑，显式处理左/上拉伸
        double newWidth = _originalWidth;
        double newHeight = _originalHeight;
        double newLeft = _originalLeft;
        double newTop = _originalTop;
        var vm = this.DataContext as DocumentElementViewModel;
        // Falls back to 0.1 when there is no view model, so a size never reaches zero or goes
        // negative.
        var minWidth = vm?.MinWidth ?? 0.1;
        var minHeight = vm?.MinHeight ?? 0.1;
        // The control's flag and the view model's flag must both be true; a null view model counts
        // as allowing it.
        bool canUpdateWidth = this.CanUpdateWidth && (vm == null || vm.CanUpdateWidth);
        bool canUpdateHeight = this.CanUpdateHeight && (vm == null || vm.CanUpdateHeight);
        switch (_resizeDirection)
        {
            case "topleft":
                if (canUpdateWidth)
                {
                    newWidth = _originalWidth - dx;
                    newLeft = _originalLeft + dx;
                }
                if (canUpdateHeight)
                {
                    newHeight = _originalHeight - dy;
                    newTop = _originalTop + dy;
                }
                break;
            case "top":
                if (canUpdateHeight)
                {
                    newHeight = _originalHeight - dy;
                    newTop = _originalTop + dy;
                }
                break;
            case "topright":
                if (canUpdateWidth)
                    newWidth = _originalWidth + dx;
                if (canUpdateHeight)
                {
                    newHeight = _originalHeight - dy;
                    newTop = _originalTop + dy;
                }
                break;
            case "left":
                if (canUpdateWidth)
                {
                    newWidth = _originalWidth - dx;
                    newLeft = _originalLeft + dx;
                }
                break;
            case "right":
                if (canUpdateWidth)
                    newWidth = _originalWidth + dx;
                break;
            case "bottomleft":
                if (canUpdateWidth)
                {
                    newWidth = _originalWidth - dx;
                    newLeft = _originalLeft + dx;
                }
                if (canUpdateHeight)
                    newHeight = _originalHeight + dy;
                break;
            case "bottom":
                if (canUpdateHeight)
                    newHeight = _originalHeight + dy;
                break;
            case "bottomright":
                if (canUpdateWidth)
                    newWidth = _originalWidth + dx;
                if (canUpdateHeight)
                    newHeight = _originalHeight + dy;
                break;
        }
        // 限制最小尺寸
        if (newWidth < minWidth)
        {
            // 保证左/上边界不会超界
            if (_resizeDirection.Contains("left"))
                newLeft = _originalLeft + _originalWidth - minWidth;
            // When clamping a left-side drag, left is placed so the right edge keeps its place.
            // Example: left 100, width 200, min 20, dx 190 gives width 10, which clamps to width
            // 20 at left 280, so the right edge is still 300. Contains("left") covers left,
            // topleft and bottomleft.
            newWidth = minWidth;
        }
        if (newHeight < minHeight)
        {
            // Same anchoring for top-side drags: top becomes original top plus original height
            // minus the minimum, so the bottom edge is kept.
            if (_resizeDirection.Contains("top"))
                newTop = _originalTop + _originalHeight - minHeight;
            newHeight = minHeight;
        }
        // For the left and right handles height is never written. Left, top and width are still
        // assigned, unchanged when the direction does not touch them.
        bool isHorizontalThumb = _resizeDirection == "left" || _resizeDirection == "right";
        // 设置到 ViewModel（优先）
        if (vm != null)
        {
            // When a view model exists, only it is updated; the control's own Width, Height and
            // Canvas position are written only in the else branch.
            vm.Left = newLeft;
            vm.Top = newTop;
            if (canUpdateWidth)
                vm.Width = newWidth;
            if (canUpdateHeight && !isHorizontalThumb)
                vm.Height = newHeight;
        }
        else
        {
            Canvas.SetLeft(this, newLeft);
            Canvas.SetTop(this, newTop);
            if (canUpdateWidth)
                this.Width = newWidth;
            if (canUpdateHeight && !isHorizontalThumb)
                this.Height = newHeight;
        }
        e.Handled = true;
    }

    /// <summary>
    /// OnResizeCompleted runs only when a drag was active, so a stray release does not close an
    /// undo step that was never opened.
    /// </summary>
    private void OnResizeHandleReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (_isResizing)
            (DataContext as DocumentElementViewModel)?.OnResizeCompleted();
        _isResizing = false;
        e.Pointer.Capture(null);
        string[] handles = { "ResizeHandleTopLeft", "ResizeHandleTop", "ResizeHandleTopRight",
                            "ResizeHandleLeft", "ResizeHandleRight",
                            "ResizeHandleBottomLeft", "ResizeHandleBottom", "ResizeHandleBottomRight" };
        foreach (var name in handles)
        {
            var rect = this.FindControl<Rectangle>(name);
        }
        e.Handled = true;
    }

    /// <summary>
    /// Maps a thumb's Name to a ResizeDirection; any unrecognized name returns None.
    /// </summary>
    private ResizeDirection GetResizeDirection(Thumb thumb)
    {
        switch (thumb.Name)
        {
            case "ThumbTopLeft":
                return ResizeDirection.TopLeft;
            case "ThumbTop":
                return ResizeDirection.Top;
            case "ThumbTopRight":
                return ResizeDirection.TopRight;
            case "ThumbRight":
                return ResizeDirection.Right;
            case "ThumbBottomRight":
                return ResizeDirection.BottomRight;
            case "ThumbBottom":
                return ResizeDirection.Bottom;
            case "ThumbBottomLeft":
                return ResizeDirection.BottomLeft;
            case "ThumbLeft":
                return ResizeDirection.Left;
            default:
                return ResizeDirection.None;
        }
    }

    /// <summary>
    /// Pointer angle comes from Atan2 in degrees, in the range -180 to 180, measured around the
    /// center in parent coordinates. Without a parent, nothing is recorded and _isRotating stays
    /// false, so later moves are ignored.
    /// </summary>
    private void OnRotatePointerPressed(object sender, PointerPressedEventArgs e)
    {
        _rotateCenter = GetControlCenter();
        var parent = Parent as Visual;
        if (parent != null)
        {
            _startPoint = e.GetPosition(parent);
            _startAngle = Math.Atan2(_startPoint.Y - _rotateCenter.Y, _startPoint.X - _rotateCenter.X) * 180.0 / Math.PI;
            _initialAngle = GetCurrentRotateAngle();
            _isRotating = true;
            e.Pointer.Capture(ThumbRotate);
        }
    }

    private void OnRotatePointerMoved(object sender, PointerEventArgs e)
    {
        if (!_isRotating) return;
        var parent = Parent as Visual;
        if (parent == null) return;
        var mouse = e.GetPosition(parent);
        double currentAngle = Math.Atan2(mouse.Y - _rotateCenter.Y, mouse.X - _rotateCenter.X) * 180.0 / Math.PI;
        // Atan2 jumps at ±180. For example, start 170 and current -170 give -340, which the check
        // below turns into 20.
        double deltaAngle = currentAngle - _startAngle;
        // 补偿跨越180/-180边界的情况
        if (deltaAngle > 180) deltaAngle -= 360;
        if (deltaAngle < -180) deltaAngle += 360;
        // Wraps into [0, 360): initial 350 plus delta 20 gives 370 % 360 = 10. Initial 10 minus 30
        // gives -20, which C# % leaves negative, so 360 is added for 340.
        double newAngle = (_initialAngle + deltaAngle) % 360.0;
        if (newAngle < 0) newAngle += 360;
        SetRotateAngle(newAngle);
    }

    private void OnRotatePointerReleased(object sender, PointerReleasedEventArgs e)
    {
        // Clears the rotation state even if no rotation was active.
        _isRotating = false;
        e.Pointer.Capture(null);
    }

    // 获取控件中心点
    private Point GetControlCenter()
    {
        var parent = Parent as Visual;
        if (parent == null) return new Point(0, 0);
        var pos = this.TranslatePoint(new Point(0, 0), parent);
        if (pos == null) return new Point(0, 0);
        return new Point(pos.Value.X + Bounds.Width / 2, pos.Value.Y + Bounds.Height / 2);
    }
    // 获取当前控件的旋转角度
    private double GetCurrentRotateAngle()
    {
        var vm = this.DataContext;
        // Works with any DataContext that has a RotateAngle property, and returns 0 when it has
        // none. The unboxing cast requires the property's value to be a double; a float, for
        // instance, throws InvalidCastException.
        var prop = vm?.GetType().GetProperty("RotateAngle");
        if (prop != null)
            return (double)(prop.GetValue(vm) ?? 0);
        return 0.0;
    }
    // 设置控件的旋转角度
    private void SetRotateAngle(double angle)
    {
        var vm = this.DataContext;
        var prop = vm?.GetType().GetProperty("RotateAngle");
        // Does nothing when the DataContext has no RotateAngle property.
        if (prop != null)
            prop.SetValue(vm, angle);
    }

    /// <summary>
    /// Places the thumb on a circle whose radius is half the larger side. Angle 0 points right, and
    /// with Y pointing down, positive angles go clockwise. For a 200x100 element centered at
    /// (150,100), 90 degrees puts the thumb center at (150,200).
    /// </summary>
    private void UpdateRotateThumbPosition(double angle)
    {
        if (ThumbRotate == null) return;
        var rotateCenter = GetControlCenter();
        var rad = angle * Math.PI / 180.0;
        var radius = Math.Max(Bounds.Width, Bounds.Height) / 2;
        var thumbX = rotateCenter.X + radius * Math.Cos(rad);
        var thumbY = rotateCenter.Y + radius * Math.Sin(rad);
        if (Parent is Panel)
        {
            Canvas.SetLeft(ThumbRotate, thumbX - ThumbRotate.Width / 2);
            Canvas.SetTop(ThumbRotate, thumbY - ThumbRotate.Height / 2);
        }
    }

    // 计算新的Bounds
    private Rect CalculateNewBounds(Rect start, Vector rotatedVector, ResizeDirection direction)
    {
        // Start from half the original size, so an axis that the direction does not touch keeps
        // its original size after doubling.
        double width = start.Width / 2;
        double height = start.Height / 2;
        if (direction.HasFlag(ResizeDirection.Left) || direction.HasFlag(ResizeDirection.Right))
        {
            // The vector components act as half-sizes with a floor of 5, so a resized side is at
            // least 10.
            width = Math.Max(Math.Abs(rotatedVector.X), 5);
        }
        if (direction.HasFlag(ResizeDirection.Top) || direction.HasFlag(ResizeDirection.Bottom))
        {
            height = Math.Max(Math.Abs(rotatedVector.Y), 5);
        }
        var newWidth = width * 2;
        var newHeight = height * 2;
        double centerX = 0;
        double centerY = 0;
        // The anchor is the right edge (start.X + start.Width) for Left and the left edge
        // (start.X) for Right; otherwise it is the horizontal center. Vertical anchoring below
        // follows the same pattern.
        if (direction.HasFlag(ResizeDirection.Left))
            centerX = start.X + start.Width / 2 + start.Width / 2;
        else if (direction.HasFlag(ResizeDirection.Right))
            centerX = start.X + start.Width / 2 - start.Width / 2;
        else centerX = start.X + start.Width / 2;
        if (direction.HasFlag(ResizeDirection.Top))
            centerY = start.Y + start.Height / 2 + start.Height / 2;
        else if (direction.HasFlag(ResizeDirection.Bottom))
            centerY = start.Y + start.Height / 2 - start.Height / 2;
        else
            centerY = start.Y + start.Height / 2;
        double newX;
        // Left puts the new rectangle's right edge at the anchor, Right starts it at the anchor,
        // and otherwise it is centered. Example: start (10,20,100,50), Right, vector (40,7) gives
        // (10,20,80,50).
        if (direction.HasFlag(ResizeDirection.Left))
            newX = centerX - newWidth;
        else if (direction.HasFlag(ResizeDirection.Right))
            newX = centerX;
        else
            newX = centerX - newWidth / 2;
        double newY;
        if (direction.HasFlag(ResizeDirection.Top))
            newY = centerY - newHeight;
        else if (direction.HasFlag(ResizeDirection.Bottom))
            newY = centerY;
        else
            newY = centerY - newHeight / 2;
        
        return new Rect(newX, newY, newWidth, newHeight);
    }

    /// <summary>
    /// Position is written only when the parent is a Canvas; the size is always written.
    /// </summary>
    private void ApplyBounds(Rect bounds)
    {
        if (Parent is Canvas)
        {
            Canvas.SetLeft(this, bounds.X);
            Canvas.SetTop(this, bounds.Y);
        }
        Width = bounds.Width;
        Height = bounds.Height;
    }
}
