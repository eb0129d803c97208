/*
 * A border-based drag handle that resizes a DocumentElementEditContainer placed on a Canvas,
 * taking the edge or corner it drags from its own horizontal and vertical alignment. A tunnelled
 * press records the target's Canvas position, bounds and height-to-width ratio, plus the pointer's
 * top-level position, then captures the pointer and subscribes to PointerMoved. Each move starts
 * again from those recorded values. It turns the pointer travel into the target's unrotated axes,
 * divides it by the document scale, applies the Square or Uniform constraint and runs the edge
 * helpers on working copies. It then writes Canvas.Left, Canvas.Top, Width and Height back to the
 * target. The view model's OnResizeStart and OnResizeCompleted bracket each drag, and a release,
 * or a move reporting the left button released, ends it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.ViewModels;
using norlenex.Util;
using System;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Views.Edit;


namespace Norlenex.Document.Views.Edit;

/// <summary>
/// 调整控件大小的拖动手柄
/// </summary>
public partial class ResizeThumb : Border
{
    /// <summary>
    /// Chooses the constraint applied to each move: Square derives both axes from one offset,
    /// Uniform keeps the start height-to-width ratio, and any other value, including the default
    /// Any, leaves the offset unchanged.
    /// </summary>
    public static StyledProperty<SizeType> SizeTypeProperty =
        AvaloniaProperty.Register<ResizeThumb, SizeType>(nameof(SizeType), SizeType.Any);

    /// <summary>
    /// The container being resized. A press does nothing while it is null or IsLocked, and the
    /// other members dereference it with the null-forgiving operator, so they need it set.
    /// </summary>
    public static StyledProperty<DocumentElementEditContainer?> TargetProperty =
        AvaloniaProperty.Register<ResizeThumb, DocumentElementEditContainer?>(nameof(Target));

    /// <summary>
    /// Edge or corner being dragged, read from this thumb's alignment at each press.
    /// </summary>
    private ResizeType _resizeType;
    /// <summary>
    /// Start height divided by start width, used by Uniform; a target 200 wide and 100 high gives
    /// 0.5.
    /// </summary>
    private double _ratio;
    /// <summary>
    /// Size and Canvas position at press or at the last restart. Every move measures its offset
    /// against these rather than adding moves together.
    /// </summary>
    private double _startWidth, _startHeight;
    private double _startLeft, _startTop;
    /// <summary>
    /// Working copies reset on each move, changed in turn by the edge helpers, then written to the
    /// target.
    /// </summary>
    private double _tempWith, _tempHeight;
    private double _tempLeft, _tempTop;
    /// <summary>
    /// Pointer position at press, in top-level coordinates, the same space the move position is
    /// read in.
    /// </summary>
    private Point _startPoint;
    /// <summary>
    /// Absolute floors applied after the thumb's own MinWidth and MinHeight, so the target never
    /// reaches zero or negative size.
    /// </summary>
    public const double MinTargetWidth = 0.1;
    public const double MinTargetHeight = 0.1;

    public ResizeThumb()
    {
        // Tunnelling handlers let the thumb see press and release before its descendants can mark
        // them handled.
        this.AddHandler(PointerPressedEvent, ResizeThumb_PreviewMouseLeftButtonDown, RoutingStrategies.Tunnel);
        this.AddHandler(PointerReleasedEvent, ResizeThumb_PreviewMouseLeftButtonUp, RoutingStrategies.Tunnel);
    }

    public SizeType SizeType
    {
        get => GetValue(SizeTypeProperty);
        // SetCurrentValue changes the value without replacing a binding or style set on the
        // property.
        set => SetCurrentValue(SizeTypeProperty, value);
    }

    public DocumentElementEditContainer? Target
    {
        get => GetValue(TargetProperty);
        set => SetCurrentValue(TargetProperty, value);
    }

    #region Move funcs

    /// <summary>
    /// Left or Right alignment combined with Top or Bottom gives a corner, and with any other
    /// vertical alignment gives that side. Otherwise Top or Bottom alone is used. When neither axis
    /// matches, the default Left is returned.
    /// </summary>
    private ResizeType GetResizeType(Control element)
    {
        var result = ResizeType.Left;
        if (element.HorizontalAlignment == HorizontalAlignment.Left)
        {
            if (element.VerticalAlignment == VerticalAlignment.Top)
            {
                return ResizeType.LeftTop;
            }
            else if (element.VerticalAlignment == VerticalAlignment.Bottom)
            {
                return ResizeType.LeftBottom;
            }
            else
            {
                return ResizeType.Left;
            }
        }
        else if (element.HorizontalAlignment == HorizontalAlignment.Right)
        {
            if (element.VerticalAlignment == VerticalAlignment.Top)
            {
                return ResizeType.RightTop;
            }
            else if (element.VerticalAlignment == VerticalAlignment.Bottom)
            {
                return ResizeType.RightBottom;
            }
            else
            {
                return ResizeType.Right;
            }
        }
        else
        {
            if (element.VerticalAlignment == VerticalAlignment.Top)
            {
                return ResizeType.Top;
            }
            else if (element.VerticalAlignment == VerticalAlignment.Bottom)
            {
                return ResizeType.Bottom;
            }
        }

        return result;
    }

    private void ResizeThumb_MouseMove(object? sender, PointerEventArgs e)
    {
        var point = e.GetCurrentPoint(this);
        // A move reporting the left button released ends the drag exactly as the release handler
        // does.
        if (point.Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonReleased)
        {
            ResizeThumb_PreviewMouseLeftButtonUp(sender, null);
            return;
        }

        // Reset to the start values so each move recomputes the whole resize from the drag start.
        _tempHeight = _startHeight;
        _tempLeft = _startLeft;
        _tempTop = _startTop;
        _tempWith = _startWidth;
        var transformOrgin = GetRenderTransformOrigin();
        var angle = GetRotateAngle();
        // Rotation centre in canvas coordinates; left 100, top 50, size 200x100 and origin (0.5,
        // 0.5) give (200, 100).
        var center = new Point(_startLeft + _tempWith * transformOrgin.X, _startTop + _tempHeight * transformOrgin.Y);
        // Both points are turned back by the target's angle around that centre, so their
        // difference lies along the target's own width and height axes.
        var oldPoint = Rotate(_startPoint, center, angle);
        var topLevel = TopLevel.GetTopLevel(this);
        var pos = e.GetPosition(topLevel);
        var newPoint = Rotate(pos, center, angle);

        var deltaPoint = newPoint - oldPoint;
        var element = Target!.DataContext as DocumentElementViewModel;
        // Pointer travel is in screen units; at ActualScale 2 a 40-unit drag becomes 20 units of
        // target size.
        var sx = element!.OwnerDocument!.ActualScale;
        var sy = element!.OwnerDocument!.ActualScale;
        deltaPoint = deltaPoint.WithX(deltaPoint.X / sx);
        deltaPoint = deltaPoint.WithY(deltaPoint.Y / sy);
        // A constraint may turn a side drag into a corner drag, so that both width and height
        // follow.
        var realResizeType = _resizeType;
        // Square: side drags become corner drags whose other axis is derived from the same offset.
        // For example, Right with X = 15 sets Y = 15 and resizes as RightBottom, so both sides
        // grow by 15.
        if (SizeType == SizeType.Square)
        {
            switch (_resizeType)
            {
                case ResizeType.Left:
                    deltaPoint = deltaPoint.WithY(deltaPoint.Y - deltaPoint.X);
                    realResizeType = ResizeType.LeftBottom;
                    break;
                case ResizeType.Right:
                    deltaPoint = deltaPoint.WithY(deltaPoint.X);
                    realResizeType = ResizeType.RightBottom;
                    break;
                case ResizeType.Top:
                    deltaPoint = deltaPoint.WithX(deltaPoint.X - deltaPoint.Y);
                    realResizeType = ResizeType.RightTop;
                    break;
                case ResizeType.Bottom:
                    deltaPoint = deltaPoint.WithX(deltaPoint.Y);
                    realResizeType = ResizeType.RightBottom;
                    break;
                case ResizeType.LeftTop:
                    // LeftTop grows width by -X and height by -Y; the more negative value is
                    // copied to the other axis, so the larger growth wins: X = -20, Y = -5 gives Y
                    // = -20.
                    if (deltaPoint.X <= deltaPoint.Y)
                    {
                        deltaPoint = deltaPoint.WithY(deltaPoint.X);
                    }
                    else
                    {
                        deltaPoint = deltaPoint.WithX(deltaPoint.Y);
                    }

                    break;
                // For LeftBottom and RightTop the chosen offset is subtracted from the other
                // component rather than copied. For example, LeftBottom with X = -10, Y = 4
                // satisfies -10 <= -4, so Y becomes 14.
                case ResizeType.LeftBottom:
                    if (deltaPoint.X <= -deltaPoint.Y)
                    {
                        deltaPoint = deltaPoint.WithY(deltaPoint.Y - deltaPoint.X);
                    }
                    else
                    {
                        deltaPoint = deltaPoint.WithX(deltaPoint.X - deltaPoint.Y);
                    }

                    break;
                case ResizeType.RightTop:
                    if (deltaPoint.X >= -deltaPoint.Y)
                    {
                        deltaPoint = deltaPoint.WithY(deltaPoint.Y - deltaPoint.X);
                    }
                    else
                    {
                        deltaPoint = deltaPoint.WithX(deltaPoint.X - deltaPoint.Y);
                    }

                    break;
                case ResizeType.RightBottom:
                    // RightBottom mirrors LeftTop: the larger of X and Y is copied to the other
                    // axis.
                    if (deltaPoint.X >= deltaPoint.Y)
                    {
                        deltaPoint = deltaPoint.WithY(deltaPoint.X);
                    }
                    else
                    {
                        deltaPoint = deltaPoint.WithX(deltaPoint.Y);
                    }

                    break;
            }
        }
        else if (SizeType == SizeType.Uniform)
        {
            switch (_resizeType)
            {
                case ResizeType.Left:
                    deltaPoint = deltaPoint.WithY(deltaPoint.Y - deltaPoint.X * _ratio);
                    realResizeType = ResizeType.LeftBottom;
                    break;
                case ResizeType.Right:
                    deltaPoint = deltaPoint.WithY(deltaPoint.X * _ratio);
                    realResizeType = ResizeType.RightBottom;
                    break;
                case ResizeType.Top:
                    // Top with Y = -10, X = 0 and ratio 0.5 sets X to 20; RightTop then adds 20 to
                    // width and 10 to height.
                    deltaPoint = deltaPoint.WithX(deltaPoint.X - deltaPoint.Y / _ratio);
                    realResizeType = ResizeType.RightTop;
                    break;
                case ResizeType.Bottom:
                    deltaPoint = deltaPoint.WithX(deltaPoint.Y / _ratio);
                    realResizeType = ResizeType.RightBottom;
                    break;
                case ResizeType.LeftTop:
                    if (deltaPoint.X <= deltaPoint.Y / _ratio)
                    {
                        deltaPoint = deltaPoint.WithY(deltaPoint.X * _ratio);
                    }
                    else
                    {
                        deltaPoint = deltaPoint.WithX(deltaPoint.Y / _ratio);
                    }

                    break;
                case ResizeType.LeftBottom:
                    if (deltaPoint.X <= -deltaPoint.Y / _ratio)
                    {
                        deltaPoint = deltaPoint.WithY(deltaPoint.Y - deltaPoint.X * _ratio);
                    }
                    else
                    {
                        deltaPoint = deltaPoint.WithX(deltaPoint.X - deltaPoint.Y / _ratio);
                    }

                    break;
                case ResizeType.RightTop:
                    if (deltaPoint.X >= -deltaPoint.Y / _ratio)
                    {
                        deltaPoint = deltaPoint.WithY(deltaPoint.Y - deltaPoint.X * _ratio);
                    }
                    else
                    {
                        deltaPoint = deltaPoint.WithX(deltaPoint.X - deltaPoint.Y / _ratio);
                    }

                    break;
                case ResizeType.RightBottom:
                    if (deltaPoint.X >= deltaPoint.Y / _ratio)
                    {
                        deltaPoint = deltaPoint.WithY(deltaPoint.X * _ratio);
                    }
                    else
                    {
                        deltaPoint = deltaPoint.WithX(deltaPoint.Y / _ratio);
                    }

                    break;
            }
        }

        // When the target sizes its height itself, the vertical offset is dropped; Y is zeroed at
        // every rotation angle.
        if (!Target.CanUpdateHeight)
        {
            var rotateTransform = GetRotateTransform();
            if (rotateTransform!.Angle == 90 || rotateTransform.Angle == 270)
            {
                deltaPoint = deltaPoint.WithY(0);
            }
            else
            {
                deltaPoint = deltaPoint.WithY(0);
            }
        }

        // Likewise, the horizontal offset is zeroed when the target sizes its width itself.
        if (!Target.CanUpdateWidth)
        {
            var rotateTransform = GetRotateTransform();
            if (rotateTransform!.Angle == 90 || rotateTransform.Angle == 270)
            {
                deltaPoint = deltaPoint.WithX(0);
            }
            else
            {
                deltaPoint = deltaPoint.WithX(0);
            }
        }

        // Corner types run the horizontal helper first, so the vertical helper sees working values
        // that are already updated.
        switch (realResizeType)
        {
            case ResizeType.Left:
                ResizeLeft(deltaPoint, angle, transformOrgin);
                break;
            case ResizeType.Right:
                ResizeRight(deltaPoint, angle, transformOrgin);
                break;
            case ResizeType.Top:
                ResizeTop(deltaPoint, angle, transformOrgin);
                break;
            case ResizeType.Bottom:
                ResizeBottom(deltaPoint, angle, transformOrgin);
                break;
            case ResizeType.LeftTop:
                ResizeLeft(deltaPoint, angle, transformOrgin);
                ResizeTop(deltaPoint, angle, transformOrgin);
                break;
            case ResizeType.LeftBottom:
                ResizeLeft(deltaPoint, angle, transformOrgin);
                ResizeBottom(deltaPoint, angle, transformOrgin);
                break;
            case ResizeType.RightTop:
                ResizeRight(deltaPoint, angle, transformOrgin);
                ResizeTop(deltaPoint, angle, transformOrgin);
                break;
            case ResizeType.RightBottom:
                ResizeRight(deltaPoint, angle, transformOrgin);
                ResizeBottom(deltaPoint, angle, transformOrgin);
                break;
        }


        // Position is always written; each size is written only where the target allows it.
        Target.SetCurrentValue(Canvas.LeftProperty, _tempLeft);
        Target.SetCurrentValue(Canvas.TopProperty, _tempTop);
        if (Target.CanUpdateWidth)
        {
            Target.SetCurrentValue(WidthProperty, _tempWith);
        }

        if (Target.CanUpdateHeight)
        {
            Target.SetCurrentValue(HeightProperty, _tempHeight);
        }
    }

    /// <summary>
    /// Pointer from the last real press, kept across restarts so capture can be reapplied.
    /// </summary>
    private IPointer? _pointer;

    /// <summary>
    /// Unsubscribes the move and size handlers, releases capture and notifies the view model. The
    /// move handler and the size handler also call it with a null argument.
    /// </summary>
    private void ResizeThumb_PreviewMouseLeftButtonUp(object? sender, PointerReleasedEventArgs? e)
    {
        this.PointerMoved -= ResizeThumb_MouseMove;
        if (Target != null)
        {
            Target.SizeChanged -= Target_SizeChanged;
        }
        _pointer?.Capture(null);
        OnResizeCompleted();
    }

    /// <summary>
    /// Also called with e == null to restart a drag; the start point and captured pointer of the
    /// running drag are then kept.
    /// </summary>
    private void ResizeThumb_PreviewMouseLeftButtonDown(object? sender, PointerPressedEventArgs? e)
    {
        // Without a target, or with a locked one, nothing is recorded, captured or subscribed.
        if (Target == null || Target.IsLocked)
            return;

        if (e != null)
        {
            _startPoint = e.GetPosition(TopLevel.GetTopLevel(this));
            _pointer = e.Pointer;
        }
        _startLeft = Canvas.GetLeft(Target);
        _startTop = Canvas.GetTop(Target);
        _startWidth = Target.Bounds.Width;
        _startHeight = Target.Bounds.Height;
        _resizeType = GetResizeType(this);

        // A ratio of 1 is used when either start size is zero, which the fixed-ratio math would
        // divide by.
        _ratio = 1;
        if (_startHeight != 0 && _startWidth != 0)
            _ratio = _startHeight / _startWidth;

        // While captured, pointer events keep going to this thumb even when the pointer leaves it.
        _pointer?.Capture(this);

        // An axis the target sizes by itself needs SizeChanged tracking.
        if (!Target.CanUpdateHeight || !Target.CanUpdateWidth)
        {
            // Removing before adding keeps one subscription across repeated presses and restarts.
            Target.SizeChanged -= Target_SizeChanged;
            Target.SizeChanged += Target_SizeChanged;
        }

        OnResizeStart();
        // Same remove-then-add pattern for the move handler.
        this.PointerMoved -= ResizeThumb_MouseMove;
        this.PointerMoved += ResizeThumb_MouseMove;
    }

    /// <summary>
    /// Reacts only to height changes while the rotation is exactly 90, 180 or 270 degrees; other
    /// angles, including no rotation, leave the drag alone. It shifts the Canvas position by part
    /// of the height change, then restarts the drag through the release and press handlers with
    /// null arguments. The restart rereads the start values from the target, and the view model
    /// sees a completed and start pair.
    /// </summary>
    private void Target_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (e.HeightChanged)
        {
            var deltaHeight = e.NewSize.Height - _startHeight;
            var transformOrgin = GetRenderTransformOrigin();
            var rotateType = GetRotateTransform()?.Angle ?? 0;
            if (rotateType == 90)
            {
                // At 90 degrees with origin Y of 0.5, a height 20 above the start gives deltaTop
                // 10, so top and left each drop by 10. At 270 degrees, left rises instead.
                var deltaTop = deltaHeight * transformOrgin.Y;
                _startTop = Canvas.GetTop(Target!) - deltaTop;
                _startLeft = Canvas.GetLeft(Target!) - deltaTop;
                Target!.SetCurrentValue(Canvas.TopProperty, _startTop);
                Target.SetCurrentValue(Canvas.LeftProperty, _startLeft);
                _startHeight = e.NewSize.Height;
                ResizeThumb_PreviewMouseLeftButtonUp(sender, null);
                ResizeThumb_PreviewMouseLeftButtonDown(sender, null);
            }
            else if (rotateType == 180)
            {
                // At 180 degrees the top moves by the full change: height growing by 20 moves it
                // up 20.
                var deltaTop = deltaHeight;
                _startTop = Canvas.GetTop(Target!) - deltaTop;
                Target!.SetCurrentValue(Canvas.TopProperty, _startTop);
                ResizeThumb_PreviewMouseLeftButtonUp(sender, null);
                ResizeThumb_PreviewMouseLeftButtonDown(sender, null);
            }
            else if (rotateType == 270)
            {
                var deltaTop = deltaHeight * transformOrgin.Y;
                _startTop = Canvas.GetTop(Target!) - deltaTop;
                _startLeft = Canvas.GetLeft(Target!) + deltaTop;
                Target!.SetCurrentValue(Canvas.TopProperty, _startTop);
                Target.SetCurrentValue(Canvas.LeftProperty, _startLeft);
                _startHeight = e.NewSize.Height;
                ResizeThumb_PreviewMouseLeftButtonUp(sender, null);
                ResizeThumb_PreviewMouseLeftButtonDown(sender, null);
            }
        }
    }

    /// <summary>
    /// Exceptions from the view model are logged and swallowed, so the drag goes on.
    /// </summary>
    private void OnResizeStart()
    {
        try
        {
            if (Target!.DataContext is DocumentElementViewModel element)
            {
                element.OnResizeStart();
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error: {e}");
        }
    }

    private void OnResizeCompleted()
    {
        try
        {
            if (Target!.DataContext is DocumentElementViewModel element)
            {
                element.OnResizeCompleted();
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error: {e}");
        }
    }

    /// <summary>
    /// Null when the target's RenderTransform is anything other than a RotateTransform.
    /// </summary>
    public RotateTransform? GetRotateTransform()
    {
        return Target!.RenderTransform as RotateTransform;
    }

    /// <summary>
    /// Radians; 90 degrees gives π/2, and a target without a RotateTransform gives 0.
    /// </summary>
    public double GetRotateAngle()
    {
        if (Target!.RenderTransform is RotateTransform rotateTransform)
        {
            return rotateTransform.Angle * Math.PI / 180;
        }

        return 0;
    }

    public Point GetRenderTransformOrigin()
    {
        // Used as fractions of width and height when the rotation centre is computed.
        return Target!.RenderTransformOrigin.Point;
    }


    /// <summary>
    /// Width shrinks by X. Left and Top then move by the difference between the rotated right edge
    /// point before and after. At angle 0 that difference is the width change: width 200 with X =
    /// 30 gives 170, Left rises by 30, and the right edge stays where it was.
    /// </summary>
    private void ResizeLeft(Vector deltaPoint, double angle, Point transformOrgin)
    {
        var center =
            new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
        var old = new Point(_tempWith, 0);
        _tempWith -= deltaPoint.X;
        // MinWidth here is this thumb's own layout property, since the class is a Border, checked
        // before the MinTargetWidth floor.
        if (_tempWith < MinWidth)
        {
            _tempWith = MinWidth;
        }

        if (_tempWith < MinTargetWidth)
        {
            _tempWith = MinTargetWidth;
        }

        var newCenter =
            new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
        var oldRotate = Rotate(old, center, angle);
        var newNew = new Point(_tempWith, 0);
        var newRotate = Rotate(newNew, newCenter, angle);
        var resize = newRotate - oldRotate;

        _tempLeft -= resize.X;
        _tempTop += resize.Y;
    }

    /// <summary>
    /// Width grows by X. The local origin is rotated around the old and the new centre; at angle 0
    /// both results are equal, so Left and Top stay. At other angles the difference offsets the
    /// moved rotation centre.
    /// </summary>
    private void ResizeRight(Vector deltaPoint, double angle, Point transformOrgin)
    {
        var center =
            new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
        _tempWith += deltaPoint.X;
        if (_tempWith < MinWidth)
        {
            _tempWith = MinWidth;
        }

        if (_tempWith < MinTargetWidth)
        {
            _tempWith = MinTargetWidth;
        }

        var newCenter =
            new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
        var start = new Point(0, 0);
        var oldRotate = Rotate(start, center, angle);
        var newRotate = Rotate(start, newCenter, angle);
        var resize = newRotate - oldRotate;

        _tempLeft -= resize.X;
        _tempTop += resize.Y;
    }

    /// <summary>
    /// Vertical mirror of ResizeLeft: at angle 0, height 100 with Y = -20 becomes 120 and Top drops
    /// by 20, so the bottom edge stays.
    /// </summary>
    private void ResizeTop(Vector deltaPoint, double angle, Point transformOrgin)
    {
        var center =
            new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
        var oldRotate = Rotate(new Point(0, _tempHeight), center, angle);
        _tempHeight -= deltaPoint.Y;
        if (_tempHeight < MinHeight)
        {
            _tempHeight = MinHeight;
        }

        if (_tempHeight < MinTargetHeight)
        {
            _tempHeight = MinTargetHeight;
        }

        var newCenter =
            new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
        var newRotate = Rotate(new Point(0, _tempHeight), newCenter, angle);
        var resize = newRotate - oldRotate;

        _tempLeft += resize.X;
        _tempTop -= resize.Y;
    }

    /// <summary>
    /// Vertical mirror of ResizeRight: height grows by Y, and Left and Top change only through the
    /// rotated origin offset.
    /// </summary>
    private void ResizeBottom(Vector deltaPoint, double angle, Point transformOrgin)
    {
        var center =
            new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
        var start = new Point(0, 0);
        var oldRotate = Rotate(start, center, angle);
        _tempHeight += deltaPoint.Y;
        if (_tempHeight < MinHeight)
        {
            _tempHeight = MinHeight;
        }

        if (_tempHeight < MinTargetHeight)
        {
            _tempHeight = MinTargetHeight;
        }

        var newCenter =
            new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
        var newRotate = Rotate(start, newCenter, angle);
        var resize = newRotate - oldRotate;

        _tempLeft += resize.X;
        _tempTop -= resize.Y;
    }

    /// <summary>
    /// Uses the standard rotation form with the angle negated, turning p1 about the centre; with
    /// angle π/2, an offset of (10, 0) becomes (0, -10), so a point 10 to the right of the centre
    /// ends 10 above it.
    /// </summary>
    private static Point Rotate(Point p1, Point center, double angle)
    {
        var rotatedX = (p1.X - center.X) * Math.Cos(angle) +
                       (p1.Y - center.Y) * Math.Sin(angle) + center.X;
        var rotatedY = -(p1.X - center.X) * Math.Sin(angle) +
                       (p1.Y - center.Y) * Math.Cos(angle) + center.Y;

        return new Point(rotatedX, rotatedY);
    }

    #endregion
}
