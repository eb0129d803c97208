/*
 * Drag handle that moves its own Point property by the pointer's travel while the target edit
 * container is unlocked. A tunnelling press records the pointer in the target's parent coordinates
 * and the current Point, snapshots the element view model's DisplayRect, calls its OnResizeStart,
 * then subscribes move and release handlers and captures the pointer. Each move sets Point to the
 * start value plus the pointer offset. Release undoes the capture and subscriptions and reports
 * OnResizeCompleted only when DisplayRect actually changed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using norlenex.Util;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.ViewModels;


namespace Norlenex.Document.Views.Edit
{
    public partial class DragMovePointView : Border
    {
        public DragMovePointView()
        {
            // Registered for the tunnel phase so the handle sees the press before its children do.
            this.AddHandler(PointerPressedEvent, DragMovePointView_PreviewMouseLeftButtonDown, RoutingStrategies.Tunnel);
        }
        public static StyledProperty<DocumentElementEditContainer> TargetProperty = AvaloniaProperty.Register<DragMovePointView, DocumentElementEditContainer>("Target");


        #region MouseMove

        private Point _startPoint;
        private Point _mouseDownPoint;
        /// <summary>
        /// DisplayRect at press time; null when no drag start was recorded.
        /// </summary>
        Rect? _lastRect;

        private void DragMovePointView_MouseMove(object sender, PointerEventArgs e)
        {
            if(Target==null)
            {
                return;
            }
            // Checked on every move, so locking the target mid-drag freezes the handle.
            if (Target.IsLocked)
            {
                return;
            }
            var point = e.GetPosition(Target.Parent as Control);
            // 鼠标移动时的处理逻辑
            var delta = point - _mouseDownPoint;
            // Example: pressed at (100, 50) with Point (10, 10); the pointer at (130, 45) gives
            // delta (30, -5) and Point (40, 5).
            var newPoint = _startPoint+ delta;
            this.Point = newPoint;
        }

        public DocumentElementEditContainer Target { get => GetValue<DocumentElementEditContainer>(TargetProperty); set => SetCurrentValue<DocumentElementEditContainer>(TargetProperty, value); }
        public Point Point { get => GetValue<Point>(PointProperty); set => SetCurrentValue<Point>(PointProperty, value); }

        public static StyledProperty<Point> PointProperty = AvaloniaProperty.Register<DragMovePointView, Point>("Point");

        private void DragMovePointView_PreviewMouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            if (this.Target == null || this.Target.IsLocked)
                return;
            _mouseDownPoint = e.GetPosition(this.Target.Parent as Control);
            _startPoint = this.Point;
            this.OnResizeStart();
            // Removing before adding keeps a single subscription if a second press arrives before
            // release.
            this.PointerMoved -= DragMovePointView_MouseMove;
            this.PointerMoved += DragMovePointView_MouseMove;
            this.PointerReleased -= DragMovePointView_MouseLeftButtonUp;
            this.PointerReleased += DragMovePointView_MouseLeftButtonUp;
            // Capture keeps move and release events coming when the pointer leaves the handle.
            e.Pointer.Capture(this);
        }

        private void DragMovePointView_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
        {
            e.Pointer.Capture(null);
            this.PointerMoved -= DragMovePointView_MouseMove;
            this.PointerReleased -= DragMovePointView_MouseLeftButtonUp;
            this.OnMouseUp();
        }

        private void OnMouseUp()
        {
            OnResizeCompleted();
        }

        private void OnResizeStart()
        {
            try
            {
                var element = this.Target.DataContext as DocumentElementViewModel;
                if (element != null)
                {
                    _lastRect = element.DisplayRect;
                    element.OnResizeStart();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failing view model never stops the drag itself.
                Log.Error($"Error:{ex}");
            }
        }

        private void OnResizeCompleted()
        {
            try
            {
                var element = this.Target.DataContext as DocumentElementViewModel;
                if (element != null)
                {
                    var currentRect = element.DisplayRect;
                    // A null _lastRect means no start snapshot, so completion is reported only
                    // after a recorded start and a real change of rectangle.
                    if (_lastRect != default && currentRect != _lastRect)
                    {
                        element.OnResizeCompleted();
                    }
                }
                // Cleared so a later release without a new start cannot compare against a stale
                // rectangle.
                _lastRect = default;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        protected Avalonia.Media.Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }
    }
}
#endregion
