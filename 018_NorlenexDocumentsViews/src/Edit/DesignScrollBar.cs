/*
 * Draws a scroll thumb on its parent panel and keeps it two-way synchronized with how far Target
 * is scrolled inside Target's parent. Size, layout and parent-size events from Target call
 * UpdateScrollBar, which maps the VirtualScrollViewBox viewport onto the thumb's length and Canvas
 * offset. Clicks on the parent, Move and OnDragMove go the other way: they position the thumb,
 * then convert its offset back into a scroll offset. The _isUpdateByScrollBar flag keeps the two
 * directions from feeding each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using WPF.Controls;
using Utils;
using WPF.Controls.Helpers;

namespace Norlenex.Documents.Views.Edit
{
    /*
     * 虚拟的ScrollBar,自己写一个，是想达到那种边调边观测的效果。暂时没想好在Visual层怎么实现.
     */ 
    public class DesignScrollBar : Border, IDragMoveTarget
    {
        /// <summary>
        /// Each change of Target unhooks the handlers from the old element and its parent, then
        /// hooks them on the new ones, so only the current Target drives the thumb.
        /// </summary>
        public static DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(FrameworkElement), typeof(DesignScrollBar), new PropertyMetadata(null, OnTargetChanged));
        public FrameworkElement Target { get { return (FrameworkElement)GetValue(TargetProperty); } set { SetCurrentValue(TargetProperty, value); } }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// Set only while OnDragMove pushes an offset into the view box, so that layout events
        /// raised by its forced layout passes do not recompute the thumb and override where the
        /// user put it.
        /// </summary>
        private bool _isUpdateByScrollBar = false;

        public DesignScrollBar()
        {
            this.Loaded += new RoutedEventHandler(DesignScrollBar_Loaded);
           
        }

        void DesignScrollBar_Loaded(object sender, RoutedEventArgs e)
        {
            // The click handler goes on the parent because the thumb covers only part of the
            // track; removing it before adding keeps one subscription if Loaded fires again.
            var parent = this.Parent as FrameworkElement;
            parent.MouseLeftButtonDown -= new MouseButtonEventHandler(Parent_MouseLeftButtonDown);
            parent.MouseLeftButtonDown += new MouseButtonEventHandler(Parent_MouseLeftButtonDown);
        }

        /// <summary>
        /// Clicking the track outside the thumb moves the thumb's leading edge to the click point,
        /// clamped so it cannot pass the far end; e.g. track 300 wide, thumb 60, click at 280 gives
        /// left 240. The offset is then applied through OnDragMove.
        /// </summary>
        private void Parent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == this)
                return;
            var pageElement = sender as FrameworkElement;
            Point p = e.GetPosition(sender as UIElement);
            if (this.Orientation == Orientation.Horizontal)
            {
                double left = p.X;
                if (left + this.ActualWidth > pageElement.ActualWidth)
                {
                    left = pageElement.ActualWidth - this.ActualWidth;
                }
                Canvas.SetLeft(this, left);
            }
            else
            {
                double top = p.Y;
                if (top + this.ActualHeight > pageElement.ActualHeight)
                {
                    top = pageElement.ActualHeight - this.ActualHeight;
                }
                Canvas.SetTop(this, top);
            }
            this.OnDragMove();
        }

        private static void OnTargetChanged(DependencyObject sender,DependencyPropertyChangedEventArgs args)
        {
            var scrollBar = sender as DesignScrollBar;
            if (args.OldValue != null)
            {
                var oldTarget = args.OldValue as FrameworkElement;
                oldTarget.SizeChanged -= new SizeChangedEventHandler(scrollBar.NewTarget_SizeChanged);
                oldTarget.LayoutUpdated -= new EventHandler(scrollBar.NewTarget_LayoutUpdated);
                (oldTarget.Parent as FrameworkElement).SizeChanged -= new SizeChangedEventHandler(scrollBar.Parent_SizeChanged);
            }
            if (args.NewValue != null)
            {
                var newTarget = args.NewValue as FrameworkElement;
                newTarget.SizeChanged -= new SizeChangedEventHandler(scrollBar.NewTarget_SizeChanged);
                newTarget.SizeChanged += new SizeChangedEventHandler(scrollBar.NewTarget_SizeChanged);
                newTarget.LayoutUpdated -= new EventHandler(scrollBar.NewTarget_LayoutUpdated);
                newTarget.LayoutUpdated += new EventHandler(scrollBar.NewTarget_LayoutUpdated);
                var parent = newTarget.Parent as FrameworkElement;
                parent.SizeChanged -= new SizeChangedEventHandler(scrollBar.Parent_SizeChanged);
                parent.SizeChanged += new SizeChangedEventHandler(scrollBar.Parent_SizeChanged);
            }
        }

      

        void Parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateScrollBar();
        }

        void NewTarget_LayoutUpdated(object sender, EventArgs e)
        {
            this.UpdateScrollBar();
        }

        void NewTarget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateScrollBar();
        }

        /// <summary>
        /// Thumb length is track length times viewport/virtual size, and thumb offset is viewport
        /// offset scaled by track/virtual size. E.g. track 200, viewport 100 wide at left 80,
        /// virtual width 400: width 200*100/400 = 50, left 80*200/400 = 40.
        /// </summary>
        private void UpdateScrollBar()
        {
            if (this.Target == null|| this.Target.Parent == null)
                return;
            if (_isUpdateByScrollBar)
                return;
            var parent = this.Parent as FrameworkElement;
            VirtualScrollViewBox viewBox = new VirtualScrollViewBox(Target.Parent as FrameworkElement, Target);
            var viewport = viewBox.ViewprotRect;
            var virtualScreen = viewBox.VirtualViewRect;
            if (this.Orientation == Orientation.Horizontal)
            {
                // An empty viewport collapses the thumb and leaves its position untouched.
                if (viewport.IsEmpty)
                {
                    this.Width = 0;
                    return;
                }
                double actualWidth = parent.ActualWidth * viewport.Width / virtualScreen.Width;
                if (this.Width != actualWidth)
                {
                    this.Width = actualWidth;
                }
                double left = viewport.Left * parent.ActualWidth / virtualScreen.Width;
                if (Canvas.GetLeft(this) != left)
                {
                    Canvas.SetLeft(this, left);
                }
            }
            else
            {
                if (viewport.IsEmpty)
                {
                    this.Height = 0;
                    return;
                }
                this.Height = parent.ActualHeight * viewport.Height / virtualScreen.Height;
                Canvas.SetTop(this, viewport.Top * parent.ActualHeight / virtualScreen.Height);
            }
        }

        #region IDragMoveTarget 成员

        /// <summary>
        /// Inverse of UpdateScrollBar: thumb offset times virtual size over track size becomes the
        /// scroll offset, so left 40 on a 200 track with virtual width 400 scrolls to 80.
        /// </summary>
        public void OnDragMove()
        {
            var parent = this.Parent as FrameworkElement;
            //到top/left 到 viewbox的offset
            _isUpdateByScrollBar = true;
            VirtualScrollViewBox viewBox = new VirtualScrollViewBox(Target.Parent as FrameworkElement, Target);
            var virtualScreen = viewBox.VirtualViewRect;
            if (this.Orientation == Orientation.Horizontal)
            {
                double left = Canvas.GetLeft(this);
                viewBox.SetHorizontalOffset(left * virtualScreen.Width / parent.ActualWidth);
            }
            else
            {
                double top = Canvas.GetTop(this);
                viewBox.SetVerticalOffset(top * virtualScreen.Height / parent.ActualHeight);
            }
            // Both layouts are forced while the flag is still set, so the events they raise are
            // ignored before it is cleared.
            Target.UpdateLayout();
            this.UpdateLayout();
            _isUpdateByScrollBar = false;
        }

        /// <summary>
        /// Steps the thumb by 10 units, forward when flag is true and back otherwise, clamped to
        /// [0, track length minus thumb length]; e.g. left 5 stepped back becomes 0. The result is
        /// then applied as a scroll offset.
        /// </summary>
        public void Move(bool flag)
        {
            var parent = this.Parent as FrameworkElement;
            int nJum = 10;
            if (!flag)
            {
                nJum = -10;
            }
            if (this.Orientation == Orientation.Horizontal)
            {
                double left = Canvas.GetLeft(this);
                left += nJum;
                if (left < 0)
                {
                    left = 0;
                }
                if (left + this.ActualWidth > parent.ActualWidth)
                {
                    left = parent.ActualWidth - this.ActualWidth;
                }
                Canvas.SetLeft(this, left);
            }
            else
            {
                double top = Canvas.GetTop(this);
                top += nJum;
                if (top < 0)
                {
                    top = 0;
                }
                if (top + this.ActualHeight > parent.ActualHeight)
                {
                    top = parent.ActualHeight - this.ActualHeight;
                }
                Canvas.SetTop(this, top);
            }
            this.OnDragMove();
        }

        #endregion
    }
}
