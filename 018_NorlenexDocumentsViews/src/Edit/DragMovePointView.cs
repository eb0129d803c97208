/*
 * Provides a draggable handle that moves its Point dependency property by the mouse's
 * displacement, measured in the coordinate space of Target's parent. Pressing the button records
 * both start points, captures the mouse and attaches move and release handlers, which are removed
 * again on release. The drag is wrapped in the view model's OnResizeStart and OnResizeCompleted,
 * and completion is reported only when DisplayRect actually changed. A locked or missing Target
 * ignores input.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using Norlenex.Documents.ViewModels;
using Utils;
using Utils.WPF;
using Norlenex.Documents.Views.Edit;
using WPF.Controls.Helpers;
using WPF.Controls;

namespace Norlenex.Documents.Views.Edit
{
    public class DragMovePointView : Border
    {
        private Point _startPoint, _mouseDownPoint;
        private Rect? _lastRect = null;

        public static DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(DocumentElementEditContainer), typeof(DragMovePointView));
        public static DependencyProperty PointProperty = DependencyProperty.Register("Point", typeof(Point), typeof(DragMovePointView));
        [Bindable(true)]
        public DocumentElementEditContainer Target { get { return (DocumentElementEditContainer)GetValue(TargetProperty); } set { SetCurrentValue(TargetProperty, value); } }

        [TypeConverter(typeof(PointConverter))]
        public Point Point { get { return (Point)GetValue(PointProperty); } set { SetCurrentValue(PointProperty, value); } }

        public DragMovePointView()
        {
            PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DragMovePointView_PreviewMouseLeftButtonDown);
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription even if a press
        /// arrives without a matching release. Capture keeps moves and the release arriving while
        /// the pointer is outside the handle.
        /// </summary>
        void DragMovePointView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Target == null)
                return;
            if (this.Target.IsLocked)
                return;
            _mouseDownPoint = e.GetPosition(this.Target.Parent as UIElement);
            _startPoint = this.Point;
            this.OnResizeStart();
            this.MouseMove -= new MouseEventHandler(DragMovePointView_MouseMove);
            this.MouseMove += new MouseEventHandler(DragMovePointView_MouseMove);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(DragMovePointView_MouseLeftButtonUp);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(DragMovePointView_MouseLeftButtonUp);
            this.CaptureMouse();
        }

        private void OnMouseUp()
        {
            this.OnResizeCompleted();
        }

        /// <summary>
        /// Point is the start value plus the mouse delta: pressed at (100,50) with Point (10,10),
        /// moving to (130,45) gives v = (30,-5) and Point (40,5).
        /// </summary>
        void DragMovePointView_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Target == null)
                return;
            if (this.Target.IsLocked)
                return;
            Vector v = e.GetPosition(this.Target.Parent as UIElement)-_mouseDownPoint;
            Point p = _startPoint + v;
            Point = p;
        }

        void DragMovePointView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
            this.MouseMove -= new MouseEventHandler(DragMovePointView_MouseMove);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(DragMovePointView_MouseLeftButtonUp);
            this.OnMouseUp();
        }

        private void OnResizeStart()
        {
            try
            {
                var viewModel = this.Target.DataContext as DocumentElementViewModel;
                if (viewModel != null)
                {
                    _lastRect = viewModel.DisplayRect;
                    viewModel.OnResizeStart();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// _lastRect is null when OnResizeStart found no view model, so no completion is raised for
        /// a drag that never started. Resetting it makes each drag compare against its own start.
        /// </summary>
        private void OnResizeCompleted()
        {
            try
            {
                var viewModel = this.Target.DataContext as DocumentElementViewModel;
                if (viewModel != null)
                {
                    var newRect = viewModel.DisplayRect;
                    if (_lastRect != null&&newRect!=_lastRect.Value)
                    {
                        viewModel.OnResizeCompleted();
                    }
                }
                _lastRect = null;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Returning null turns off layout clipping, so the handle can be drawn beyond its layout
        /// slot.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }
    }
}
