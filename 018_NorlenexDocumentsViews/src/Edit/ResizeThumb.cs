/*
 * Lets the user drag a handle to resize a document element on a canvas while keeping its rotated
 * placement consistent. Pressing the left button snapshots the target's Canvas position, actual
 * size and height-to-width ratio. It also picks the edge or corner from this thumb's own
 * alignment, captures the mouse and attaches the move handler. Each move rotates the pointer delta
 * into the target's unrotated axes and divides it by the document scale. The edge methods then
 * turn that delta into new width, height, Left and Top, which are written to the target. Releasing
 * detaches the handlers and notifies the view model; when the target cannot set its own width or
 * height, a SizeChanged handler shifts it and restarts the drag from the new state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Elements;
using Utils;
using Media = System.Windows.Media;

namespace Norlenex.Documents.Views.Edit
{
    /// <summary>
    /// A Border whose HorizontalAlignment and VerticalAlignment decide which edge or corner of the
    /// target it drags.
    /// </summary>
    public class ResizeThumb : Border
    {
        #region Properties
        /// <summary>
        /// Handle kind chosen at press from this thumb's alignment; it stays fixed for the whole
        /// drag.
        /// </summary>
        private ResizeType _resizeType;

        /// <summary>
        /// Start height divided by start width, used by FixedRatio to tie the two deltas together;
        /// 100 wide by 50 high gives 0.5.
        /// </summary>
        private double _ratio;

        /// <summary>
        /// The _start fields snapshot the target's geometry at press. They stay fixed during a drag
        /// so every move measures from the same origin, and they are re-read when the drag is
        /// restarted.
        /// </summary>
        private double _startWidth;

        private double _startHeight;

        private double _startLeft;

        private double _startTop;

        /// <summary>
        /// The _temp fields are working values: each move resets them to the _start values, the
        /// edge methods update them in turn, and the result is written to the target.
        /// </summary>
        private double _tempWith;

        private double _tempHeight;

        private double _tempLeft;

        private double _tempTop;

        /// <summary>
        /// Pointer position at press, in window coordinates.
        /// </summary>
        private Point _startPoint;

        /// <summary>
        /// Hard floor for the computed width, applied after the thumb's MinWidth, so the width
        /// never drops below 0.1 even when MinWidth is 0.
        /// </summary>
        public const double MinTargetWidth = 0.1;

        /// <summary>
        /// Same hard floor for the computed height, applied after MinHeight.
        /// </summary>
        public const double MinTargetHeight = 0.1;

        public ResizeThumb()
        {
            // Preview (tunnelling) events let the thumb see the press and release before its
            // children; MouseMove is attached only while a drag is active.
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ResizeThumb_PreviewMouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ResizeThumb_PreviewMouseLeftButtonUp);
        }

        /// <summary>
        /// 是否制定了大小
        /// </summary>
        public static DependencyProperty SizeTypeProperty = DependencyProperty.Register(
            "SizeType", typeof(SizeType), typeof(ResizeThumb));

        /// <summary>
        /// Selects how the pointer delta is constrained: FixedRatio keeps the start height-to-width
        /// ratio, FixedRatio1 forces equal width and height changes, and any other value leaves the
        /// delta free.
        /// </summary>
        public SizeType SizeType
        {
            get { return (SizeType)GetValue(SizeTypeProperty); }
            // SetCurrentValue keeps any binding on the property in place instead of replacing it
            // with a local value; Target's setter does the same.
            set { SetCurrentValue(SizeTypeProperty, value); }
        }

        public static DependencyProperty TargetProperty = DependencyProperty.Register(
            "Target", typeof(DocumentElementEditContainer), typeof(ResizeThumb));

        /// <summary>
        /// The element container being resized; a press returns early when it is null or locked.
        /// </summary>
        public DocumentElementEditContainer Target
        {
            get { return (DocumentElementEditContainer)GetValue(TargetProperty); }
            set { SetCurrentValue(TargetProperty, value); }
        }

        /// <summary>
        /// Returning null disables layout clipping, so the thumb can render outside its layout
        /// slot.
        /// </summary>
        protected override Media.Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Left or Right combined with Top or Bottom gives a corner, and Left or Right with Center
        /// or Stretch gives a side. A centred or stretched horizontal alignment with Top or Bottom
        /// gives the top or bottom side. A thumb centred or stretched in both directions falls back
        /// to Left.
        /// </summary>
        private ResizeType GetResizeType(FrameworkElement element)
        {
            ResizeType resizeType = ResizeType.Left;
            switch (element.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    switch (element.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return ResizeType.LeftTop;
                        case VerticalAlignment.Bottom:
                            return ResizeType.LeftBottom;
                        case VerticalAlignment.Center:
                        case VerticalAlignment.Stretch:
                            return ResizeType.Left;
                    }
                    break;
                case HorizontalAlignment.Right:
                    switch (element.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return ResizeType.RightTop;
                        case VerticalAlignment.Bottom:
                            return ResizeType.RightBottom;
                        case VerticalAlignment.Center:
                        case VerticalAlignment.Stretch:
                            return ResizeType.Right;
                    }
                    break;
                default:
                    switch (element.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return ResizeType.Top;
                        case VerticalAlignment.Bottom:
                            return ResizeType.Bottom;
                    }
                    break;
            }

            return resizeType;
        }

        /// <summary>
        /// Recomputes the target's geometry from the press snapshot on every move, so the result
        /// depends only on the total pointer travel since the press and not on how many moves came
        /// before.
        /// </summary>
        private void ResizeThumb_MouseMove(object sender, MouseEventArgs e)
        {
            // If the button was released without the release event reaching this thumb, the drag
            // is ended here instead.
            if (e.MouseDevice.LeftButton != MouseButtonState.Pressed)
            {
                ResizeThumb_PreviewMouseLeftButtonUp(sender, null);
                return;
            }

            // Reset the working values so a corner resize starts from the snapshot rather than
            // from the previous move's result.
            _tempHeight = _startHeight;
            _tempLeft = _startLeft;
            _tempTop = _startTop;
            _tempWith = _startWidth;

            Point transformOrgin = GetRenderTransformOrigin();
            double angle = GetRotateAngle();

            // Pivot of the target at press: its Canvas position plus the RenderTransformOrigin
            // fraction of its size; Left 10, width 100 and origin X 0.5 give X 60.
            Point eleCenterBeforeResize = new Point(_startLeft + _tempWith * transformOrgin.X,
                _startTop + _tempHeight * transformOrgin.Y);

            // The press point and the current point are rotated about the same pivot by the
            // target's angle, so their difference lies along the target's own width and height
            // axes.
            Point scalePointBeforeChange = Rotate(_startPoint, eleCenterBeforeResize, angle);

            Window window = Window.GetWindow(this);
            var ptTemp = e.GetPosition(window);
            var currentPoint = Rotate(ptTemp, eleCenterBeforeResize, angle);

            Vector deltaPoint = currentPoint - scalePointBeforeChange;

            // Dividing by the document's display scale turns window pixels into element units; at
            // scale 2 a 40-pixel drag changes the size by 20. The same scale is used for both
            // axes.
            var element = this.Target.DataContext as DocumentElementViewModel;
            var scaleXBeforeChange = element.OwnerDocument.ActualScale;
            var scaleYBeforeChange = element.OwnerDocument.ActualScale;

            deltaPoint.X = deltaPoint.X / scaleXBeforeChange;
            deltaPoint.Y = deltaPoint.Y / scaleYBeforeChange;

            // Side handles may be switched to a corner below, so that both dimensions change
            // together.
            ResizeType tempResizeType = _resizeType;

            // A side drag derives the other axis from _ratio and becomes a corner resize. For a
            // corner, the axis that moved outward more wins. With ratio 0.5 on LeftTop, dx -30 and
            // dy -10 give dy/ratio -20; since -30 <= -20, dy becomes -15 and the element grows 30
            // wide and 15 high.
            if (SizeType == SizeType.FixedRatio)
            {
                switch (_resizeType)
                {
                    case ResizeType.Left:
                        // Moving the left edge left (negative X) grows the width, so Y is negated
                        // to grow the height as well; handled as LeftBottom, the top edge stays
                        // put. Dragging 20 left with ratio 0.5 adds 20 to the width and 10 to the
                        // height.
                        deltaPoint.Y = -deltaPoint.X * _ratio;
                        tempResizeType = ResizeType.LeftBottom;
                        break;
                    case ResizeType.Right:
                        deltaPoint.Y = deltaPoint.X * _ratio;
                        tempResizeType = ResizeType.RightBottom;
                        break;
                    case ResizeType.Top:
                        // Dragging the top edge up (negative Y) grows the height; X gets the
                        // matching width growth, applied at the right edge through RightTop.
                        deltaPoint.X = -deltaPoint.Y / _ratio;
                        tempResizeType = ResizeType.RightTop;
                        break;
                    case ResizeType.Bottom:
                        deltaPoint.X = deltaPoint.Y / _ratio;
                        tempResizeType = ResizeType.RightBottom;
                        break;
                    case ResizeType.LeftTop:
                        if (deltaPoint.X <= deltaPoint.Y / _ratio)
                        {
                            deltaPoint.Y = deltaPoint.X * _ratio;
                        }
                        else
                        {
                            deltaPoint.X = deltaPoint.Y / _ratio;
                        }
                        break;
                    case ResizeType.LeftBottom:
                        if (deltaPoint.X <= -deltaPoint.Y / _ratio)
                        {
                            deltaPoint.Y = -deltaPoint.X * _ratio;
                        }
                        else
                        {
                            deltaPoint.X = -deltaPoint.Y / _ratio;
                        }
                        break;
                    case ResizeType.RightTop:
                        if (deltaPoint.X >= -deltaPoint.Y / _ratio)
                        {
                            deltaPoint.Y = -deltaPoint.X * _ratio;
                        }
                        else
                        {
                            deltaPoint.X = -deltaPoint.Y / _ratio;
                        }
                        break;
                    case ResizeType.RightBottom:
                        if (deltaPoint.X >= deltaPoint.Y / _ratio)
                        {
                            deltaPoint.Y = deltaPoint.X * _ratio;
                        }
                        else
                        {
                            deltaPoint.X = deltaPoint.Y / _ratio;
                        }
                        break;
                }
            }
            else if (SizeType == SizeType.FixedRatio1)
            {
                switch (_resizeType)
                {
                    case ResizeType.Left:
                        deltaPoint.Y = -deltaPoint.X;
                        tempResizeType = ResizeType.LeftBottom;
                        break;
                    case ResizeType.Right:
                        deltaPoint.Y = deltaPoint.X;
                        tempResizeType = ResizeType.RightBottom;
                        break;
                    case ResizeType.Top:
                        deltaPoint.X = -deltaPoint.Y;
                        tempResizeType = ResizeType.RightTop;
                        break;
                    case ResizeType.Bottom:
                        deltaPoint.X = deltaPoint.Y;
                        tempResizeType = ResizeType.RightBottom;
                        break;
                    case ResizeType.LeftTop:
                        if (deltaPoint.X <= deltaPoint.Y)
                        {
                            deltaPoint.Y = deltaPoint.X;
                        }
                        else
                        {
                            deltaPoint.X = deltaPoint.Y;
                        }
                        break;
                    case ResizeType.LeftBottom:
                        if (deltaPoint.X <= -deltaPoint.Y)
                        {
                            deltaPoint.Y = -deltaPoint.X;
                        }
                        else
                        {
                            deltaPoint.X = -deltaPoint.Y;
                        }
                        break;
                    case ResizeType.RightTop:
                        if (deltaPoint.X >= -deltaPoint.Y)
                        {
                            deltaPoint.Y = -deltaPoint.X;
                        }
                        else
                        {
                            deltaPoint.X = -deltaPoint.Y;
                        }
                        break;
                    case ResizeType.RightBottom:
                        if (deltaPoint.X >= deltaPoint.Y)
                        {
                            deltaPoint.Y = deltaPoint.X;
                        }
                        else
                        {
                            deltaPoint.X = deltaPoint.Y;
                        }
                        break;
                }
            }

            // Zeroing the delta of a dimension the target cannot set freezes that dimension at
            // every rotation. The matching edge method then leaves the size unchanged and computes
            // a zero position shift for it.
            if (!Target.CanUpdateHeight)
            {
                
               var rotateTransform = GetRotateTransform();
               if (rotateTransform != null && (rotateTransform.Angle == 90 || rotateTransform.Angle == 270))
               {
                   deltaPoint.Y = 0;
               }
               else
               {
                   deltaPoint.Y = 0;
               }
            
            }

            if (!Target.CanUpdateWidth)
            {
                var rotateTransform = GetRotateTransform();
                if (rotateTransform != null && (rotateTransform.Angle == 90 || rotateTransform.Angle == 270))
                {
                    deltaPoint.X = 0;
                }
                else
                {
                    deltaPoint.X = 0;
                }
            }

            // Corner handles run the horizontal method first and the vertical one second; the
            // second reads the width and position the first has just written, so its pivot
            // reflects the new width.
            switch (tempResizeType)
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

            // Position is always written, but size only in the dimensions the target allows; the
            // other dimension is left to the target itself.
            Target.SetCurrentValue(Canvas.LeftProperty, _tempLeft);
            Target.SetCurrentValue(Canvas.TopProperty, _tempTop);

            if (Target.CanUpdateWidth)
                Target.SetCurrentValue(FrameworkElement.WidthProperty, _tempWith);
            if (Target.CanUpdateHeight)
                Target.SetCurrentValue(FrameworkElement.HeightProperty, _tempHeight);
        }

        /// <summary>
        /// Ends a drag and also runs with null arguments from MouseMove and Target_SizeChanged.
        /// Removing a handler that is not attached does nothing, so repeated calls are harmless.
        /// </summary>
        private void ResizeThumb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.MouseMove -= new MouseEventHandler(ResizeThumb_MouseMove);
            Target.SizeChanged -= new SizeChangedEventHandler(Target_SizeChanged);
            ReleaseMouseCapture();
            OnResizeCompleted();
        }

        /// <summary>
        /// Starts a drag, or restarts one when Target_SizeChanged calls it with a null event; in
        /// that case the pointer is read from Mouse and captured with CaptureMouse.
        /// </summary>
        private void ResizeThumb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Target == null)
                return;

            if (Target.IsLocked)
                return;

            Window window = Window.GetWindow(this);

            _startPoint = e == null
                ? Mouse.GetPosition(window)
                : e.GetPosition(window);
            // The target needs Canvas.Left and Canvas.Top set; Canvas.GetLeft and GetTop return
            // NaN otherwise.
            _startLeft = Canvas.GetLeft(Target);
            _startTop = Canvas.GetTop(Target);

            // Actual sizes make the snapshot match what is rendered even when Width or Height is
            // unset.
            _startWidth = Target.ActualWidth;
            _startHeight = Target.ActualHeight;

            _resizeType = GetResizeType(this);

            // A zero-sized dimension would divide by zero, so the ratio stays 1 in that case.
            _ratio = 1;
            if (_startHeight != 0 && _startWidth != 0)
                _ratio = _startHeight / _startWidth;

            if (e == null)
            {
                CaptureMouse();
            }
            else
            {
                e.MouseDevice.Capture(this);
            }



            // When the target sizes itself in height or width, its size is watched so a change can
            // be compensated. Removing before adding keeps a single subscription when both
            // conditions hold or when the drag is restarted.
            if (!Target.CanUpdateHeight)
            {
                Target.SizeChanged -= new SizeChangedEventHandler(Target_SizeChanged);
                Target.SizeChanged += new SizeChangedEventHandler(Target_SizeChanged);
            }

            if (!Target.CanUpdateWidth)
            {
                Target.SizeChanged -= new SizeChangedEventHandler(Target_SizeChanged);
                Target.SizeChanged += new SizeChangedEventHandler(Target_SizeChanged);
            }

            // Unsubscribing before subscribing keeps a restarted drag from attaching MouseMove
            // twice.
            OnResizeStart();
            this.MouseMove -= new MouseEventHandler(ResizeThumb_MouseMove);
            this.MouseMove += new MouseEventHandler(ResizeThumb_MouseMove);
        }

        /// <summary>
        /// 目标对象大小被改变时
        /// </summary>
        private void Target_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only height changes are handled, and only at exactly 90, 180 or 270 degrees; at any
            // other angle the drag continues with no adjustment. Each handled case moves the
            // target by an amount derived from the height change, then ends and restarts the drag
            // so the snapshot matches the new size. Each restart gives the view model a completed
            // call followed by a start call.
            if (e.HeightChanged)
            {
                double changedHeight = e.NewSize.Height - _startHeight;
                Point transformOrgin = GetRenderTransformOrigin();
                double angle = GetRotateTransform() != null ? GetRotateTransform().Angle : 0;
                if (angle == 90)
                {
                    // At 90 degrees the shift is the height change times the origin's Y fraction,
                    // subtracted from both Top and Left; 20 more height with origin Y 0.5 moves
                    // both by 10.
                    double deltY = changedHeight * transformOrgin.Y;
                    _startTop = Canvas.GetTop(Target) - deltY;
                    _startLeft = Canvas.GetLeft(Target) - deltY;
                    Target.SetCurrentValue(Canvas.TopProperty, _startTop);
                    Target.SetCurrentValue(Canvas.LeftProperty, _startLeft);
                    _startHeight = e.NewSize.Height;
                    ResizeThumb_PreviewMouseLeftButtonUp(sender, null);
                    ResizeThumb_PreviewMouseLeftButtonDown(sender, null);
                }
                else if (angle == 180)
                {
                    double changedHeight_ = changedHeight;
                    // At 180 degrees Top moves up by the full height change.
                    _startTop = Canvas.GetTop(Target) - changedHeight_;
                    Target.SetCurrentValue(Canvas.TopProperty, _startTop);
                    ResizeThumb_PreviewMouseLeftButtonUp(sender, null);
                    ResizeThumb_PreviewMouseLeftButtonDown(sender, null);
                }
                else if (angle == 270)
                {
                    // At 270 degrees Top moves up and Left moves right, by the same fraction-based
                    // amount as at 90.
                    double deltY = changedHeight * transformOrgin.Y;
                    _startTop = Canvas.GetTop(Target) - deltY;
                    _startLeft = Canvas.GetLeft(Target) + deltY;
                    Target.SetCurrentValue(Canvas.TopProperty, _startTop);
                    Target.SetCurrentValue(Canvas.LeftProperty, _startLeft);
                    _startHeight = e.NewSize.Height;
                    ResizeThumb_PreviewMouseLeftButtonUp(sender, null);
                    ResizeThumb_PreviewMouseLeftButtonDown(sender, null);
                }
            }
        }

        private void OnResizeStart()
        {
            // Exceptions from the view model are logged, so they do not stop the drag from
            // starting.
            try
            {

            var element = Target.DataContext as DocumentElementViewModel;

            if (element != null)
                element.OnResizeStart();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex);
            }
        }

        private void OnResizeCompleted()
        {
            // Exceptions are logged, so the release still completes after capture has been
            // released.
            try
            {
            var element = Target.DataContext as DocumentElementViewModel;
            if (element != null)
                element.OnResizeCompleted();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex);
            }
        }

        public Media.RotateTransform GetRotateTransform()
        {
            // Null when the target's RenderTransform is not a plain RotateTransform, for example a
            // TransformGroup.
            Media.RotateTransform rotateTransform = Target.RenderTransform as Media.RotateTransform;
            return rotateTransform;
        }

        /// <summary>
        /// 获取旋转角度，以弧度表示。
        /// </summary>
        public double GetRotateAngle()
        {
            // Returns 0 when there is no RotateTransform; 90 degrees gives about 1.5708.
            Media.RotateTransform rotateTransform = Target.RenderTransform as Media.RotateTransform;
            if (rotateTransform != null)
                return (rotateTransform.Angle * Math.PI) / 180;
            return 0;
        }

        public Point GetRenderTransformOrigin()
        {
            return Target.RenderTransformOrigin;
        }

        /// <summary>
        /// 向左边（方向键）箭头拖动控制点后,调整目标对象大小和位置.
        /// </summary>
        /// <param name="deltaPoint">当前的缩放点与初始缩放点的x、y偏移量.</param>
        /// <param name="angle">目标对象旋转的角度.</param>
        /// <param name="transformOrgin">目标对象转换原点.</param>
        private void ResizeLeft(Vector deltaPoint, double angle, Point transformOrgin)
        {
            // Dragging left (negative X) grows the width. The position correction compares the
            // local point (width, 0) rotated about the old pivot with the same point for the new
            // width rotated about the new pivot.
            Point resizeBefore = new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
            Point resizeAfter = new Point(_tempWith, 0);

            _tempWith -= deltaPoint.X;

            // 防止出界(宽暂时只控制不能小于控件设定的最小值)
            if (_tempWith < MinWidth)
                _tempWith = MinWidth;
            
            // After the thumb's inherited MinWidth check, MinTargetWidth gives the hard floor.
            if (_tempWith < MinTargetWidth)
                _tempWith = MinTargetWidth;
            
            Point elementAfter = new Point(_tempLeft + _tempWith * transformOrgin.X,
                _tempTop + _tempHeight * transformOrgin.Y);

            var value = Rotate(resizeAfter, resizeBefore, angle);
            var eaValue = Rotate(new Point(_tempWith, 0), elementAfter, angle);
            // At angle 0 the rotations are identity and the difference is just the width growth,
            // so Left drops by it and the right edge stays put: width 100 to 130 with Left 50
            // gives Left 20.
            Vector deltaPointRotated = eaValue - value;

            _tempLeft -= deltaPointRotated.X;
            _tempTop += deltaPointRotated.Y;
        }

        /// <summary>
        /// 向右边（方向键）箭头拖动控制点后,调整目标对象大小和位置.
        /// </summary>
        /// <param name="deltaPoint">当前的缩放点与初始缩放点的x、y偏移量.</param>
        /// <param name="angle">目标对象旋转的角度.</param>
        /// <param name="transformOrgin">目标对象转换原点.</param>
        private void ResizeRight(Vector deltaPoint, double angle, Point transformOrgin)
        {
            // Dragging right (positive X) grows the width; the pivot is taken before the change so
            // the two rotated origins can be compared.
            var resizeBefore = new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);

            _tempWith += deltaPoint.X;

            // 防止出界(宽暂时只控制不能小于控件设定的最小值)
            if (_tempWith < MinWidth)
                _tempWith = MinWidth;

            if (_tempWith < MinTargetWidth)
                _tempWith = MinTargetWidth;

            var elementAfter = new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);

            // At angle 0, (0, 0) rotated about the old and new pivots gives the same point, so
            // Left and Top stay; under rotation the pivot moves with the width and the difference
            // shifts Left and Top.
            var resizeAfter = new Point(0, 0);

            var value = Rotate(resizeAfter, resizeBefore, angle);
            var eaValue = Rotate(resizeAfter, elementAfter, angle);

            var deltaPointRotated = eaValue - value;

            _tempLeft -= deltaPointRotated.X;
            _tempTop += deltaPointRotated.Y;
        }

        /// <summary>
        /// 向上边（方向键）箭头拖动控制点后,调整目标对象大小和位置.
        /// </summary>
        /// <param name="deltaPoint">当前的缩放点与初始缩放点的x、y偏移量.</param>
        /// <param name="angle">目标对象旋转的角度.</param>
        /// <param name="transformOrgin">目标对象转换原点.</param>
        private void ResizeTop(Vector deltaPoint, double angle, Point transformOrgin)
        {
            // Dragging up (negative Y) grows the height. The point (0, height) is rotated about
            // the pivot before the change, for comparison with the same point afterwards.
            Point resizeBefore = new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
            Point resizeAfter = new Point(0, _tempHeight);
            resizeAfter = Rotate(resizeAfter, resizeBefore, angle);

            _tempHeight -= deltaPoint.Y;

            // 防止出界(宽暂时只控制不能小于控件设定的最小值)
            if (_tempHeight < MinHeight)
                _tempHeight = MinHeight;
            
            if (_tempHeight < MinTargetHeight)
                _tempHeight = MinTargetHeight;

            Point elementAfter = new Point(_tempLeft + _tempWith * transformOrgin.X,
                _tempTop + _tempHeight * transformOrgin.Y);
            // At angle 0 the difference is exactly the height growth, so Top drops by it and the
            // bottom edge stays put: height 50 to 70 with Top 40 gives Top 20.
            Vector deltaPointRotated = Rotate(new Point(0, _tempHeight), elementAfter, angle) - resizeAfter;

            _tempLeft += deltaPointRotated.X;
            _tempTop -= deltaPointRotated.Y;
        }

        /// <summary>
        /// 向下边（方向键）箭头拖动控制点后,调整目标对象大小和位置.
        /// </summary>
        /// <param name="deltaPoint">当前的缩放点与初始缩放点的x、y偏移量.</param>
        /// <param name="angle">目标对象旋转的角度.</param>
        /// <param name="transformOrgin">目标对象转换原点.</param>
        private void ResizeBottom(Vector deltaPoint, double angle, Point transformOrgin)
        {
            // Dragging down (positive Y) grows the height; the rotated origin is taken before the
            // change for comparison afterwards.
            Point resizeBefore = new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
            Point resizeAfter = new Point(0, 0);
            resizeAfter = Rotate(resizeAfter, resizeBefore, angle);

            _tempHeight += deltaPoint.Y;

            // 防止出界(宽暂时只控制不能小于控件设定的最小值)
            if (_tempHeight < MinHeight)
                _tempHeight = MinHeight;

            if (_tempHeight < MinTargetHeight)
                _tempHeight = MinTargetHeight;

            Point elementAfter = new Point(_tempLeft + _tempWith * transformOrgin.X, _tempTop + _tempHeight * transformOrgin.Y);
            // At angle 0 both rotated origins coincide, so Left and Top stay; under rotation their
            // difference corrects the position.
            Vector deltaPointRotated = Rotate(new Point(0, 0), elementAfter, angle) - resizeAfter;

            _tempLeft += deltaPointRotated.X;
            _tempTop -= deltaPointRotated.Y;
        }

        /// <summary>
        /// Rotates p1 about center by the negative of angle in WPF's y-down coordinates, the
        /// inverse of a RotateTransform of that angle, which maps a rendered point into the
        /// element's unrotated frame. With angle pi/2, center (0, 0) and p1 (1, 0) the result is
        /// (0, -1).
        /// </summary>
        private static Point Rotate(Point p1, Point center, double angle)
        {
            double x = (p1.X - center.X) * Math.Cos(angle) + (p1.Y - center.Y) * Math.Sin(angle) + center.X;
            double y = -(p1.X - center.X) * Math.Sin(angle) + (p1.Y - center.Y) * Math.Cos(angle) + center.Y;
            return new Point(x, y);
        }
        #endregion
    }
}
