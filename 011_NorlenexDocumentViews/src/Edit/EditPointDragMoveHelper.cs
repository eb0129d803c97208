/*
 * Drives dragging of an EditPointView. A press captures the pointer when CanDragMove allows it and
 * subscribes move and release handlers on the point. Each move with the left button held maps the
 * position, taken in the point's parent coordinates, through the EditPointRule, writes the result
 * to the point's Position and raises PositionChanged. Release, or a move without the left button,
 * ends the drag, releases capture and removes the handlers.
 */
using Avalonia;
using Avalonia.Input;
using System;
using Norlenex.Document.Views.EditPointRules;
using Avalonia.Controls;

namespace Norlenex.Document.Views.Edit
{
    public class EditPointDragMoveHelper : AvaloniaObject
    {
        bool _isDragMoving;

        public EditPointDragMoveHelper(EditPointView element, EditPointRule dragMoveRule)
        {
            this.EditPointRule = dragMoveRule;
            this.Element = element;
            // Handled on PointerPressed of the point itself, so only presses on the handle start a
            // drag.
            element.PointerPressed += Element_MouseLeftButtonDown;
        }

        public EditPointRule EditPointRule { get; protected set; }

        public EditPointView Element { get; private set; }

        private void Element_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            StartDragMove(e);
        }

        /// <summary>
        /// Handlers are added even when CanDragMove returns false; the move handler then drops
        /// capture and returns without moving.
        /// </summary>
        public virtual void StartDragMove(PointerPressedEventArgs e)
        {
            // 捕获鼠标
            if (CanDragMove())
            {
                e.Pointer.Capture(Element);
            }

            // 添加鼠标移动和释放事件处理程序
            Element.PointerMoved -= Element_MouseMove;
            Element.PointerMoved += Element_MouseMove;
            Element.PointerReleased -= Element_MouseUp;
            Element.PointerReleased += Element_MouseUp;
        }

        private void Element_MouseUp(object sender, PointerReleasedEventArgs e)
        {
            OnMouseUp(e);
        }

        public bool IsDragMoving
        {
            get => _isDragMoving;
            set
            {
                // Events fire only on transitions: DragMoveStart on the first move, not on the
                // press, and a press released without moving raises neither.
                if (_isDragMoving != value)
                {
                    _isDragMoving = value;
                    if (_isDragMoving)
                    {
                        DragMoveStart?.Invoke(this, new EventArgs());
                    }
                    else
                    {
                        DragMoveEnd?.Invoke(this, new EventArgs());
                    }
                }
            }
        }

        public event EventHandler DragMoveStart;

        public event EventHandler DragMoveEnd;

        private void OnMouseUp(PointerEventArgs e)
        {
            IsDragMoving = false;

            // 释放鼠标捕获
            e.Pointer.Capture(null);

            // 移除事件处理程序避免内存泄漏
            Element.PointerReleased -= Element_MouseUp;
            Element.PointerMoved -= Element_MouseMove;
        }

        /// <summary>
        /// Returns true in the base class; an override returning false blocks both capture and
        /// movement.
        /// </summary>
        protected virtual bool CanDragMove()
        {
            return true;
        }


        private void Element_MouseMove(object sender, PointerEventArgs e)
        {
            // 确保只有在鼠标左键按下时才使用鼠标捕获
            if (e.GetCurrentPoint(Element).Properties.IsLeftButtonPressed)
            {
                if (!CanDragMove())
                {
                    //如果不能移动则释放鼠标捕获
                    e.Pointer.Capture(null);
                    return;
                }
                // Re-captures if capture was lost during the drag.
                if (e.Pointer.Captured != Element)
                {
                    e.Pointer.Capture(Element);
                }

                var parentCanvas = Element.Parent as Control;
                // 在处理鼠标移动时，获取相对于父容器的坐标
                var parentPos = e.GetPosition(parentCanvas);
                // The rule decides the final point from the raw parent-space position.
                var point = EditPointRule.GetEditPoint(parentPos);

                // 处理鼠标移动时的逻辑
                IsDragMoving = true;
                Element.Position = point;
                // 调用位置改变事件
                PositionChanged?.Invoke(this, new EventArgs());
            }
            else
            {
                // A move with the left button already up ends the drag the same way a release
                // does.
                OnMouseUp(e);
            }
        }

        public event EventHandler PositionChanged;

    }
}
