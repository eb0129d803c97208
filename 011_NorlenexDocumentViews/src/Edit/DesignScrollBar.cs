/*
 * Keeps a thumb control on a Canvas in step with a scrolled target control, and scrolls the target
 * when the thumb moves. Target changes rewire size and layout handlers on the target and its
 * parent, and each of these events calls UpdateScrollBar. UpdateScrollBar builds a
 * VirtualScrollViewBox over the target's parent and the target, then scales the thumb's length and
 * position to the parent panel. Clicks on the panel, Move and OnDragMove go the other way: they
 * read the thumb's Canvas position and pass it to the view box as a scroll offset.
 * _isUpdateByScrollBar keeps the two directions from feeding back into each other.
 */
using norlenex.Util;
using Avalonia.Layout;
using System;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Input;
using Norlenex.Document.Views.Controls;

namespace Norlenex.Document.Views.Edit
{
    public class DesignScrollBar : Border, IDragMoveTarget
    {




        /// <summary>
        /// The control being scrolled; its parent is what the view box treats as the viewport.
        /// Changes are routed through the static class handler to OnTargetChanged.
        /// </summary>
        public static StyledProperty<Control> TargetProperty =
    AvaloniaProperty.Register<DesignScrollBar, Control>(nameof(Target));

        public Control Target
        {
            get { return GetValue(TargetProperty); }
            set { SetCurrentValue(TargetProperty, value); }
        }

        /// <summary>
        /// Set only while OnDragMove runs, so that layout events from its own UpdateLayout calls do
        /// not resize or reposition the thumb.
        /// </summary>
        private bool _isUpdateByScrollBar;

        /// <summary>
        /// A plain CLR property with no change notification, so changing it only takes effect at
        /// the next update or press.
        /// </summary>
        public Orientation Orientation { get; set; }

        static DesignScrollBar()
        {
            TargetProperty.Changed.AddClassHandler<DesignScrollBar>((control, e) => control.OnTargetChanged(control, e));
        }

        public DesignScrollBar()
        {

            // The parent is not known until the control is loaded, so the press handler is hooked
            // up here and not in the constructor.
            Loaded += DesignScrollBar_Loaded;

        }

        private void DesignScrollBar_Loaded(object? sender, RoutedEventArgs e)
        {
            var parent = this.Parent as Control;
            // Removing before adding means a repeated Loaded event leaves only one subscription.
            parent.PointerPressed -= Parent_MouseLeftButtonDown;
            parent.PointerPressed += Parent_MouseLeftButtonDown;

        }

        private void Parent_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
        {
            // Presses on the thumb itself bubble up to the parent too; they are ignored here so
            // that only clicks on the bare track cause a jump.
            if (e.Source == this)
            {
                return;
            }

            //判断 鼠标的方位

            if (sender is Control parent)
            {
                // The click point becomes the thumb's leading edge, clamped at the far end only:
                // parent width 300, thumb width 50 and a click at X 280 give 280 + 50 > 300, so X
                // becomes 250.
                var p = e.GetPosition(sender as Control);
                if (Orientation == Orientation.Horizontal)
                {
                    var X = p.X;
                    if (X + this.Bounds.Width > parent.Bounds.Width)
                    {
                        X = parent.Bounds.Width - this.Bounds.Width;
                    }
                    Canvas.SetLeft(this, X);
                }
                else
                {
                    var Y = p.Y;
                    if (Y + this.Bounds.Height > parent.Bounds.Height)
                    {
                        Y = parent.Bounds.Height - this.Bounds.Height;
                    }
                    Canvas.SetTop(this, Y);
                }


            }

            // Pushes the new thumb position to the target as a scroll offset.
            OnDragMove();


        }



        private void OnTargetChanged(object sender, AvaloniaPropertyChangedEventArgs args)
        {
            DesignScrollBar? scrollbar = sender as DesignScrollBar;

            // Detaches from the old target and its parent, so an old target no longer drives this
            // thumb.
            if (args.OldValue != null)
            {
                var target = args.OldValue as Control;
                target.SizeChanged -= scrollbar.NewTarget_SizeChanged;
                target.LayoutUpdated -= scrollbar.NewTarget_LayoutUpdated;


                var parent = target.Parent as Control;
                parent.SizeChanged -= scrollbar.Parent_SizeChanged;



            }

            if (args.NewValue != null)
            {
                var target = args.NewValue as Control;

                // Removing before adding guards against a double subscription if the same control
                // is assigned again.
                target.SizeChanged -= scrollbar.NewTarget_SizeChanged;
                target.SizeChanged += scrollbar.NewTarget_SizeChanged;
                target.LayoutUpdated -= scrollbar.NewTarget_LayoutUpdated;
                target.LayoutUpdated += scrollbar.NewTarget_LayoutUpdated;

                var parent = target.Parent as Control;
                // A target that is not yet in the tree has no parent, so only its own events are
                // wired.
                if (parent != null)
                {
                    parent.SizeChanged -= scrollbar.Parent_SizeChanged;
                    parent.SizeChanged += scrollbar.Parent_SizeChanged;
                }



            }


        }



        private void Parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScrollBar();
        }

        private void NewTarget_LayoutUpdated(object sender, EventArgs e)
        {
            UpdateScrollBar();
        }

        private void NewTarget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScrollBar();
        }

        private void UpdateScrollBar()
        {

            // Nothing can be measured until the target sits inside a parent viewport.
            if (Target == null || Target.Parent == null)
            {
                return;
            }

            // Skips the update while a drag is being applied, so the thumb is not pulled back to a
            // position computed mid-drag.
            if (this._isUpdateByScrollBar)
            {
                return;
            }

            var Panenl = this.Parent as Control;

            // ViewprotRect is used as the visible part and VirtualViewRect as the full extent, and
            // their ratio scales the thumb.
            VirtualScrollViewBox scrollViewer = new VirtualScrollViewBox(Target.Parent as Control, Target);

            var clientRect = scrollViewer.ViewprotRect;

            var imageRect = scrollViewer.VirtualViewRect;

            if (Orientation == Orientation.Horizontal)
            {
                if (clientRect.Width < 0)
                {
                    this.Width = 0;
                    return;
                }

                // Panel width 200, visible width 400 and full width 1600 give a thumb width of 200
                // * 400 / 1600 = 50; a visible left of 800 then places it at 800 * 200 / 1600 =
                // 100.
                var new_width = Panenl.Bounds.Width * clientRect.Width / imageRect.Width;

                // Comparing first avoids setting the same value again, because each set can start
                // another layout pass and another LayoutUpdated.
                if (this.Width != new_width)
                {
                    this.Width = new_width;
                }


                var new_left = clientRect.Left * Panenl.Bounds.Width / imageRect.Width;
                if (Canvas.GetLeft(this) != new_left)
                {
                    Canvas.SetLeft(this, new_left);
                }

            }
            else
            {
                // The vertical branch tests the full height, while the horizontal branch tests the
                // visible width.
                if (imageRect.Height < 0)
                {
                    this.Height = 0;
                    return;
                }

                this.Height = Panenl.Bounds.Height * clientRect.Height / imageRect.Height;

                Canvas.SetTop(this, clientRect.Top * Panenl.Bounds.Height / imageRect.Height);
            }
        }

        public void OnDragMove()
        {
            var parent = this.Parent;
            var panel = Target.Parent;

            // Raised before the offset is applied, so UpdateScrollBar ignores the layout work that
            // follows.
            this._isUpdateByScrollBar = true;

            VirtualScrollViewBox scrollViewer = new VirtualScrollViewBox(Target.Parent as Control, Target);

            var imageRect = scrollViewer.VirtualViewRect;

            if (Orientation == Orientation.Horizontal)
            {
                var left = Canvas.GetLeft(this);
                // The thumb's Canvas coordinate is passed unscaled as the offset.
                scrollViewer.SetHorizontalOffset(left);
            }
            else
            {
                var top = Canvas.GetTop(this);
                scrollViewer.SetVerticalOffset(top);
            }

            // Forces layout now, so the target shows the new offset before the flag is cleared.
            Target.UpdateLayout();

            this.UpdateLayout();


            this._isUpdateByScrollBar = false;

        }

        public void Move(bool flag)
        {
            var parent = this.Parent as Control;
            // Each call nudges the thumb 10 units: forward when flag is true, back when it is
            // false.
            int Step = 10;
            if (!flag)
            {
                Step = -10;
            }
            if (Orientation == Orientation.Horizontal)
            {
                var X = Canvas.GetLeft(this);
                X += Step;

                // Clamps to the start and then to the end, so a thumb wider than the parent ends
                // up at a negative position.
                if (X < 0)
                {
                    X = 0;
                }
                if (X + this.Bounds.Width > parent.Bounds.Width)
                {
                    X = parent.Bounds.Width - this.Bounds.Width;
                }
                Canvas.SetLeft(this, X);
            }
            else
            {
                var Y = Canvas.GetTop(this);
                Y += Step;
                if (Y < 0)
                {
                    Y = 0;
                }
                if (Y + this.Bounds.Height > parent.Bounds.Height)
                {
                    Y = parent.Bounds.Height - this.Bounds.Height;
                }
                Canvas.SetTop(this, Y);
            }
            OnDragMove();
        }
    }
}
