/*
 * Turns presses on an edit point into drags. A left-button press hooks MouseMove and MouseUp. Each
 * move with the button held maps the pointer through the EditPointRule and writes the result to
 * the point's Position. Release ends the drag and unhooks the handlers. IsDragMoving turns these
 * steps into DragMoveStart and DragMoveEnd events, PositionChanged fires after each applied move,
 * and CanDragMove can veto both capture and movement.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.ViewModels.EditPointRules;

namespace Norlenex.Documents.Views.Edit
{
    public class EditPointDragMoveHelper : DependencyObject
    {
        public EditPointDragMoveHelper(EditPointView element, EditPointRule dragMoveRule)
        {
            this.EditPointRule = dragMoveRule;
            this.Element = element;
            element.MouseLeftButtonDown += Element_MouseLeftButtonDown;
        }

        public EditPointRule EditPointRule { get; protected set; }

        public EditPointView Element { get; private set; }

        private void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.StartDragMove();
        }

        public virtual void StartDragMove()
        {
            //  判断是否可进行拖动操作
            if (this.CanDragMove())
            {
                //  设置鼠标捕获
                this.Element.CaptureMouse();
            }
            //  绑定拖动处理事件
            this.Element.MouseMove -= Element_MouseMove;
            // Removing before adding keeps one subscription each, so a repeated press without a
            // release does not make each move run twice.
            this.Element.MouseMove += Element_MouseMove;
            this.Element.MouseUp -= Element_MouseUp;
            this.Element.MouseUp += Element_MouseUp;
        }

        private void Element_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.OnMouseUp();
        }

        bool _isDragMoving = false;

        public bool IsDragMoving
        {
            get
            {
                return this._isDragMoving;
            }
            set
            {
                // Events fire only on a real change, so a press and release with no move raises
                // neither DragMoveStart nor DragMoveEnd, and a run of moves raises DragMoveStart
                // once.
                if (_isDragMoving != value)
                {
                    this._isDragMoving = value;
                    if (_isDragMoving)
                    {
                        if (this.DragMoveStart != null)
                        {
                            this.DragMoveStart(this, new EventArgs());
                        }
                    }
                    else
                    {
                        if (this.DragMoveEnd != null)
                        {
                            this.DragMoveEnd(this, new EventArgs());
                        }
                    }
                }
            }
        }

        public event EventHandler DragMoveStart;

        public event EventHandler DragMoveEnd;

        /// <summary>
        /// Both the release handler and a move seen with the button up end here; setting the flag
        /// first raises DragMoveEnd while the pointer is still captured.
        /// </summary>
        private void OnMouseUp()
        {
            //  结束点拖动
            this.IsDragMoving = false;

            //  释放鼠标捕获
            this.Element.ReleaseMouseCapture();
            //  解除绑定拖动处理事件
            this.Element.MouseUp -= Element_MouseUp;
            this.Element.MouseMove -= Element_MouseMove;
        }

        protected virtual bool CanDragMove()
        {
            return true;
        }

        private void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                //  左键按下，执行移动

                //  判断是否可以被移动
                if (!CanDragMove())
                {
                    // When a drag is vetoed the capture is dropped, but the handlers stay attached
                    // until the button is released.
                    this.Element.ReleaseMouseCapture();
                    return;
                }

                //  判断是否是鼠标进行捕获
                if (!this.Element.IsMouseCaptured)
                {
                    this.Element.CaptureMouse();
                }

                //  获取鼠标相对于父元素的坐标信息
                var parent = this.Element.Parent as FrameworkElement;
                // The pointer is read in the parent's coordinates, the same space Position is
                // measured in, so the corrected point can be assigned directly.
                Point m = e.GetPosition(parent);

                //  修正后的坐标值
                Point newPointValue = EditPointRule.GetEditPoint(m);

                //  设置正在拖动
                this.IsDragMoving = true;

                //  设置点拖动位置
                this.Element.Position = newPointValue;

                if (this.PositionChanged != null)
                {
                    this.PositionChanged(this, new EventArgs());
                }
                return;
            }
            else
            {
                // A move with the left button up means MouseUp never saw the release, so the drag
                // is ended here instead.
                this.OnMouseUp();
            }
        }

        public event EventHandler PositionChanged;
    }
}
