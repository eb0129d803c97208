/*
 * Lets a control on a Canvas be dragged with the left or middle button by rewriting its
 * Canvas.Left and Canvas.Top. Setting the attached IsDragMoveEnabled property to true creates a
 * helper for that control and keeps it in a static table; setting it to false disposes and removes
 * the helper. A press records the start positions, captures the pointer and attaches move and
 * release handlers. Each move writes the new offsets, clamped to the parent unless
 * IsDragOutOfParentEnabled is set. Release or capture loss ends the drag and detaches the
 * handlers. Subclasses can veto drags via CanDragMove and change the limits via the Get…Left/Top
 * overrides.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using norlenex.Util;
using System;
using System.Collections.Generic;

namespace norlenex.util
{
    public class DragMoveHelper : AvaloniaObject, IDisposable
    {
        public static readonly AttachedProperty<bool> IsDragMoveEnabledProperty;
        public static readonly AttachedProperty<bool> IsDragMoveXEnabledProperty;
        public static readonly AttachedProperty<bool> IsDragMoveYEnabledProperty;
        public static readonly AttachedProperty<bool> IsDragOutOfParentEnabledProperty;
        /// <summary>
        /// This holds one helper per element and keeps the element referenced until
        /// IsDragMoveEnabled is set to false for it.
        /// </summary>
        private static readonly Dictionary<object, DragMoveHelper> _cache = new Dictionary<object, DragMoveHelper>();
        public Control Element { get; private set; }

        //MiddleButton是大组件模式（需PointerButton == MiddleButton），LeftButton是小组件模式（需PointerButton == LeftButton）
        public enum DragPanMode { None, LeftButton, MiddleButton }
        /// <summary>
        /// It is set from the pressed button before CanDragMove runs, so overrides can read it. It
        /// is reset to None when the drag ends or is refused.
        /// </summary>
        protected DragPanMode ActivePanMode { get; private set; } = DragPanMode.None;
        private Point _dragStartPoint;
        private double _startLeft;
        private double _startTop;
        /// <summary>
        /// This is true from an accepted press until the drag ends. IsDragMoving, by contrast,
        /// turns true only at the first move that writes a coordinate.
        /// </summary>
        private bool _isPointerDragging;

        static DragMoveHelper()
        {
            // X and Y movement default to enabled; dragging itself and leaving the parent default
            // to disabled.
            IsDragMoveEnabledProperty = AvaloniaProperty.RegisterAttached<Control, bool>("IsDragMoveEnabled", typeof(DragMoveHelper), false, false);
            IsDragMoveXEnabledProperty = AvaloniaProperty.RegisterAttached<Control, bool>("IsDragMoveXEnabled", typeof(DragMoveHelper), true, false);
            IsDragMoveYEnabledProperty = AvaloniaProperty.RegisterAttached<Control, bool>("IsDragMoveYEnabled", typeof(DragMoveHelper), true, false);
            IsDragOutOfParentEnabledProperty = AvaloniaProperty.RegisterAttached<Control, bool>("IsDragOutOfParentEnabled", typeof(DragMoveHelper), false, false);
            IsDragMoveEnabledProperty.Changed.AddClassHandler<Control>(OnIsDragMoveEnabledChanged);
        }

        public DragMoveHelper(Control element)
        {
            Element = element;
            // handledEventsToo is true, so presses already handled by a child control still start
            // a drag.
            element.AddHandler(InputElement.PointerPressedEvent, Element_PointerPressed, RoutingStrategies.Bubble, true);
            element.PointerCaptureLost += Element_PointerCaptureLost;
        }

        #region XYEnabled
        public static void SetIsDragMoveXEnabled(Control element, bool value) => element.SetCurrentValue(IsDragMoveXEnabledProperty, value);
        public static bool GetIsDragMoveXEnabled(Control element) => element.GetValue(IsDragMoveXEnabledProperty);
        public static void SetIsDragMoveYEnabled(Control element, bool value) => element.SetCurrentValue(IsDragMoveYEnabledProperty, value);
        public static bool GetIsDragMoveYEnabled(Control element) => element.GetValue(IsDragMoveYEnabledProperty);
        #endregion
        #region IsDragOutOfParentEnabled
        public static void SetIsDragOutOfParentEnabled(Control element, bool value) => element.SetCurrentValue(IsDragOutOfParentEnabledProperty, value);
        public static bool GetIsDragOutOfParentEnabled(Control element) => element.GetValue(IsDragOutOfParentEnabledProperty);
        #endregion
        private static void OnIsDragMoveEnabledChanged(Control element, AvaloniaPropertyChangedEventArgs args)
        {
            // Repeated true values reuse the existing helper instead of creating a second one.
            if (args.GetNewValue<bool>())
            {
                if (!_cache.ContainsKey(element))
                {
                    _cache[element] = new DragMoveHelper(element);
                }
            }
            else
            {
                if (_cache.TryGetValue(element, out DragMoveHelper helper))
                {
                    helper.Dispose();
                    _cache.Remove(element);
                }
            }
        }

        #region IsDragMoveEnabled
        public static void SetIsDragMoveEnabled(Control element, bool value) => element.SetCurrentValue(IsDragMoveEnabledProperty, value);
        public static bool GetIsDragMoveEnabled(Control element) => element.GetValue(IsDragMoveEnabledProperty);
        #endregion

        private void Element_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            var button = e.GetCurrentPoint(Element).Properties.PointerUpdateKind;
            // Only left and middle presses start a drag; other buttons are ignored.
            if (button != PointerUpdateKind.LeftButtonPressed && button != PointerUpdateKind.MiddleButtonPressed)
                return;
            StartDragMove(e);
        }

        public virtual void StartDragMove(PointerPressedEventArgs e)
        {
            // Start positions are in the parent's coordinates. Unset Canvas.Left or Canvas.Top
            // read as NaN and are treated as 0.
            _dragStartPoint = e.GetPosition(Element.Parent as Visual);
            _startLeft = Canvas.GetLeft(Element);
            if (double.IsNaN(_startLeft))
                _startLeft = 0;
            _startTop = Canvas.GetTop(Element);
            if (double.IsNaN(_startTop))
                _startTop = 0;
            var button = e.GetCurrentPoint(Element).Properties.PointerUpdateKind;
            ActivePanMode = button == PointerUpdateKind.MiddleButtonPressed ? DragPanMode.MiddleButton : DragPanMode.LeftButton;
            if (!CanDragMove(e))
            {
                ActivePanMode = DragPanMode.None;
                return;
            }
            _isPointerDragging = true;
            e.Pointer.Capture(Element);
            e.Handled = true;
            // Removing a handler before adding it stops repeated presses from attaching the move
            // and release handlers twice.
            Element.PointerMoved -= Element_PointerMoved;
            Element.PointerMoved += Element_PointerMoved;
            Element.PointerReleased -= Element_PointerReleased;
            Element.PointerReleased += Element_PointerReleased;
        }

        private void Element_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            EndPointerDrag(e, true);
        }

        private void Element_PointerCaptureLost(object sender, PointerCaptureLostEventArgs e)
        {
            EndPointerDrag(null, false);
        }

        /// <summary>
        /// 是否正在拖动移动
        /// </summary>
        public bool IsDragMoving
        {
            // Events fire only when the value changes, so DragMoveStart fires once per drag at the
            // first effective move and DragMoveEnd fires once when the drag ends.
            get => _isDragMoving;
            set
            {
                if (_isDragMoving != value)
                {
                    _isDragMoving = value;
                    if (_isDragMoving)
                        DragMoveStart?.Invoke(this, EventArgs.Empty);
                    else
                        DragMoveEnd?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private bool _isDragMoving;

        public event EventHandler DragMoveStart, DragMoveEnd;

        private void EndPointerDrag(PointerEventArgs e, bool releaseCapture)
        {
            // A release with no drag in progress, for example after CanDragMove refused the press,
            // only resets the mode and detaches the handlers.
            if (!_isPointerDragging && !IsDragMoving)
            {
                ActivePanMode = DragPanMode.None;
                DetachMoveHandlers();
                return;
            }
            _isPointerDragging = false;
            IsDragMoving = false;
            ActivePanMode = DragPanMode.None;
            // Capture is released only on pointer release; on capture loss the capture is already
            // gone.
            if (releaseCapture)
                e?.Pointer.Capture(null);
            DetachMoveHandlers();
        }

        private void DetachMoveHandlers()
        {
            if (Element == null) return;
            Element.PointerReleased -= Element_PointerReleased;
            Element.PointerMoved -= Element_PointerMoved;
        }

        protected virtual bool CanDragMove(PointerEventArgs e)
        {
            return true;
        }

        private void Element_PointerMoved(object sender, PointerEventArgs e)
        {
            if (!_isPointerDragging) return;
            // CanDragMove is asked again on every move, so an override can stop a drag midway.
            if (!CanDragMove(e))
            {
                EndPointerDrag(e, true);
                return;
            }
            // Capture is taken back if something else took it during the drag.
            if (e.Pointer.Captured != Element)
            {
                e.Pointer.Capture(Element);
            }
            Control parentControl = Element.Parent as Control;
            if (parentControl == null)
                return;
            Point parentPoint = e.GetPosition(parentControl);
            // The element follows the pointer's total offset from the press rather than per-move
            // deltas, so errors do not accumulate.
            Point offset = parentPoint - _dragStartPoint;
            double newLeft = _startLeft + offset.X;
            double newTop = _startTop + offset.Y;
            // Min is applied before max, so when the element is larger than the parent the
            // negative max wins. Example: parent 400 wide, element 100 wide, start left 50,
            // pointer 300 to the right gives newLeft 350, which is clamped to 300.
            if (!GetIsDragOutOfParentEnabled(Element))
            {
                double MinLeft = GetMinLeft();
                double minTop = GetMinTop();
                if (newLeft < MinLeft)
                    newLeft = MinLeft;
                if (newTop < minTop)
                    newTop = minTop;
                double maxLeft = GetMaxLeft();
                double maxTop = GetMaxTop();
                if (newLeft > maxLeft)
                    newLeft = maxLeft;
                if (newTop > maxTop)
                    newTop = maxTop;
            }
            bool changed = false;
            // A disabled axis keeps its current value even though its new offset was computed.
            if (GetIsDragMoveXEnabled(Element))
            {
                Element.SetCurrentValue(Canvas.LeftProperty, newLeft);
                changed = true;
            }
            if (GetIsDragMoveYEnabled(Element))
            {
                Element.SetCurrentValue(Canvas.TopProperty, newTop);
                changed = true;
            }
            // With both axes disabled nothing is written and no start or position events fire.
            if (changed)
            {
                IsDragMoving = true;
                (Element as IDragMoveTarget)?.OnDragMove();
                PositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 获取可拖动的最小左边位置
        /// </summary>
        protected virtual double GetMinLeft()
        {
            return 0;
        }

        /// <summary>
        /// 获取可拖动的最大左边位置
        /// </summary>
        protected virtual double GetMaxLeft()
        {
            // Uses current Bounds, so the limit follows later size changes of either control.
            return (Element.Parent as Control).Bounds.Width - Element.Bounds.Width;
        }

        protected virtual double GetMinTop()
        {
            return 0;
        }

        /// <summary>
        /// 获取可拖动的最大顶部位置
        /// </summary>
        protected virtual double GetMaxTop()
        {
            return (Element.Parent as Control).Bounds.Height - Element.Bounds.Height;
        }

        /// <summary>
        /// Ends any drag, raising DragMoveEnd if a move had happened, and unhooks all handlers.
        /// Element is null afterwards.
        /// </summary>
        public void Dispose()
        {
            _isPointerDragging = false;
            IsDragMoving = false;
            ActivePanMode = DragPanMode.None;
            DetachMoveHandlers();
            Element.RemoveHandler(InputElement.PointerPressedEvent, Element_PointerPressed);
            Element.PointerCaptureLost -= Element_PointerCaptureLost;
            Element = null;
        }

        public event EventHandler PositionChanged;
    }
}
