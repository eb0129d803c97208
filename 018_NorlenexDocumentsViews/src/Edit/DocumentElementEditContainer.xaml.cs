/*
 * Hosts one document element on the editing canvas, lets it switch into an in-place edit template,
 * and drags it together with the other selected elements. When the base class shows the selection
 * adorner, mouse handlers are attached. A double-click sets IsEditing, and the property callback
 * swaps the edit template in or out. A left-button press records the start offsets and pointer,
 * captures the mouse and notifies the selection. Each move computes a new position, may snap it to
 * sibling elements and the panel bounds, and shifts every selected unlocked container by the same
 * delta. Release ends the drag and reports it only if the rectangle changed.
 */
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Views.Edit.Adorners;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norlenex.Documents.Views.Edit
{
    public partial class DocumentElementEditContainer : DocumentElementEditContainerBase
    {
        #region 依赖属性
        public static readonly DependencyProperty CanUpdateHeightProperty =
           DependencyProperty.Register("CanUpdateHeight", typeof(bool), typeof(DocumentElementEditContainer), new PropertyMetadata(true));

        public static readonly DependencyProperty CanUpdateWidthProperty =
           DependencyProperty.Register("CanUpdateWidth", typeof(bool), typeof(DocumentElementEditContainer), new PropertyMetadata(true));

        /// <summary>
        /// Changes to IsEditing run OnIsEditingChanged, which acts only when HasEditMode is true.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty =
       DependencyProperty.Register("IsEditing", typeof(bool), typeof(DocumentElementEditContainer), new PropertyMetadata(false, OnIsEditingChanged));

        public static readonly DependencyProperty HasEditModeProperty =
       DependencyProperty.Register("HasEditMode", typeof(bool), typeof(DocumentElementEditContainer), new PropertyMetadata(false));
        #endregion

        public DocumentElementEditContainer()
        {
            InitializeComponent();
        }
        public bool CanUpdateHeight
        {
            get { return (bool)GetValue(CanUpdateHeightProperty); }
            // SetCurrentValue changes the value without replacing a binding or style setter on the
            // property; the other setters do the same.
            set { SetCurrentValue(CanUpdateHeightProperty, value); }
        }
        public bool CanUpdateWidth
        {
            get { return (bool)GetValue(CanUpdateWidthProperty); }
            set { SetCurrentValue(CanUpdateWidthProperty, value); }
        }
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetCurrentValue(IsEditingProperty, value); }
        }

        public bool HasEditMode
        {
            get { return (bool)GetValue(HasEditModeProperty); }
            set { SetCurrentValue(HasEditModeProperty, value); }
        }

        private static void OnIsEditingChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var c = sender as DocumentElementEditContainer;
            // With HasEditMode false, toggling IsEditing leaves the panels as they are.
            if (c.HasEditMode)
            {
                if (c.IsEditing)
                    c.ShowEditMode();
                else
                {
                    c.ExitEditMode();
                }
            }
        }

        private void ShowEditMode()
        {
            if (DataContext != null)
            {
                // The cursor becomes Arrow even when no edit template is found below.
                ContentPanel.Cursor = System.Windows.Input.Cursors.Arrow;
                Type type = DataContext.GetType();
                // The key comes from the runtime type name, so a view model of type
                // TextElementViewModel looks up "EditTemplate.TextElementViewModel"; if
                // TryFindResource finds nothing, the edit panel stays hidden.
                string templateKey = "EditTemplate." + type.Name;
                var template = this.TryFindResource(templateKey) as DataTemplate;
                if (template != null)
                {
                    this.EditModePanel.ContentTemplate = template;
                    this.EditModePanel.Content = this.DataContext;
                    this.EditModePanel.Visibility = Visibility.Visible;
                }
            }
        }

        public void OnStartEdit(MouseButtonEventArgs e)
        {
            var vm = DataContext as DocumentElementViewModel;
            if (vm != null)
            {
                vm.OnStartEdit(e);
            }
        }

        private void ExitEditMode()
        {
            // Clearing Content detaches the view model from the edit panel, and SizeAll restores
            // the drag cursor.
            this.EditModePanel.Visibility = Visibility.Collapsed;
            this.EditModePanel.Content = null;
            ContentPanel.Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        public override void ShowSelectedAdorner()
        {
            base.ShowSelectedAdorner();

            // The mouse handlers exist only while the element is selected; RemoveSelectedAdorner
            // unhooks the same four before calling base, so the two calls are expected to
            // alternate.
            this.MouseLeftButtonDown += MoveThumb_MouseLeftButtonDown;
            this.MouseMove += MoveThumb_MouseMove;
            this.MouseLeftButtonUp += MoveThumb_MouseLeftButtonUp;
            this.MouseDoubleClick += Target_MouseDoubleClick;
        }

        public override void RemoveSelectedAdorner()
        {
            this.MouseLeftButtonDown -= MoveThumb_MouseLeftButtonDown;
            this.MouseMove -= MoveThumb_MouseMove;
            this.MouseLeftButtonUp -= MoveThumb_MouseLeftButtonUp;
            this.MouseDoubleClick -= Target_MouseDoubleClick;
            base.RemoveSelectedAdorner();
        }

        void Target_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (HasEditMode)
            {
                // IsEditing is set first so the edit template is shown before the view model hears
                // about the edit.
                IsEditing = true;
                OnStartEdit(e);
            }
        }

        private void MoveThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnDragMoveStart(e);
        }

        #region 拖曳元素
        /// <summary>
        /// Null means no drag is in progress, and MoveThumb_MouseMove then returns early.
        /// </summary>
        Point? _lastDownPoint;
        private void OnDragMoveStart(MouseEventArgs e)
        {
            // Locked or editing elements start no drag, so _lastDownPoint stays null and later
            // moves are ignored.
            if (IsLocked)
                return;
            if (IsEditing)
                return;

            IInputElement container = this.Parent as IInputElement;

            this.Cursor = System.Windows.Input.Cursors.SizeAll;

            var dataContext = DataContext as DocumentElementViewModel;
            // Positions are computed as start offset plus total pointer displacement rather than
            // incrementally, so small steps don't accumulate error.
            _mouseDownLeft = dataContext.DisplayLeft;
            _mouseDownTop = dataContext.DisplayTop;
            // The pointer is measured relative to the parent, the same panel that move events
            // measure against.
            _lastDownPoint = e.GetPosition(container);
            // Capture keeps move and up events arriving even after the pointer leaves the element.
            CaptureMouse();

            _guideLines = new GuideLines(this.Parent as DocumentElementsEditPanel);

            OnDragMoveStart();

            //重新计算下页面吸附坐标
            _snapLeftCache = _mouseDownLeft;
            _snapTopCache = _mouseDownTop;
            _isSnapped = false;
        }

        double _mouseDownLeft, _mouseDownTop;
        private void MoveThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsLocked)
                return;

            // Unless the element is locked, every release ends the drag, even one that never
            // moved.
            OnMouseUp();
        }

        /// <summary>
        /// These hold the last applied position, after any snap, and suppress sub-pixel updates.
        /// </summary>
        double _snapLeftCache, _snapTopCache;
        bool _isSnapped;
        private void MoveThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsLocked || IsEditing)
                return;

            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            var dataContext = DataContext as DocumentElementViewModel;

            var panel = this.Parent as DocumentElementsEditPanel;
            if (panel == null)
                return;

            // Snapping applies only when the element's parent is not auto-width, exactly one
            // element is selected, and the rotation is a multiple of 90 (0 or 270 qualifies, 45
            // does not).
            bool isSnapX = (dataContext.Parent == null || dataContext.Parent.IsAutoWidth == false)
                && dataContext.OwnerDocument.SelectedElements.Count == 1
                && dataContext.RotateAngle % 90 == 0;

            if (_lastDownPoint == null)
                return;
            Point knewPosition;
            knewPosition = e.GetPosition(panel);

            // Example: press at (100,50) with start offsets (20,30), pointer now at (112,47),
            // gives left 32, top 27.
            var left = _mouseDownLeft + (knewPosition.X - _lastDownPoint.Value.X);
            var top = _mouseDownTop + (knewPosition.Y - _lastDownPoint.Value.Y);
            // Skip the update when both coordinates are within half a unit of the last applied
            // ones; for example, last 32 and new 32.3 changes nothing.
            if (Math.Abs(left - _snapLeftCache) < 0.5 && Math.Abs(top - _snapTopCache) < 0.5)
                return;

            var displayRect = dataContext.DisplayRect;
            var pageCenterX = panel.ActualWidth / 2;
            var pageCenterY = panel.ActualHeight / 2;

            IEnumerable<Rect> snapTargetRects=null;
            if (isSnapX)
            {
                //吸附其他元素
                snapTargetRects = panel.Children.OfType<DocumentElementEditContainer>().Where(x => x != this).Select(x => x.DataContext)
                .OfType<DocumentElementViewModel>().Select(x => x.DisplayRect);


                var snapRect = new Rect(left, top, displayRect.Width, displayRect.Height);
                var snapTargetRects2 = new[]{
                    new Rect(0,0,panel.ActualWidth,panel.ActualHeight)
                };
                double deltaSnapX, deltaSnapY;
                // The whole panel rectangle is added as a target, so edges can also snap to the
                // page; IsNeedSnap's deltas shift the proposed position.
                if (GuideLines.IsNeedSnap(snapRect, snapTargetRects.Concat(snapTargetRects2), out deltaSnapX, out deltaSnapY))
                {
                    left += deltaSnapX;
                    top += deltaSnapY;
                }

            }

            _snapLeftCache = left;
            _snapTopCache = top;

            // The delta is taken against this element's current DisplayRect, and every selected
            // container moves by it; for example, DisplayRect.Left 30 with left 32 moves each one
            // 2 units right.
            var deltaX = left - displayRect.Left;
            var deltaY = top - displayRect.Top;
            foreach (var item in panel.Children.OfType<DocumentElementEditContainer>())
            {
                if (item.IsSelected == false)
                    continue;

                // Locked containers stay put even when they are selected.
                if (item.IsLocked)
                    continue;

                Canvas.SetLeft(item, Canvas.GetLeft(item) + deltaX);
                Canvas.SetTop(item, Canvas.GetTop(item) + deltaY);
            }
            if (isSnapX)
                _guideLines?.ShowMultiple(dataContext.DisplayRect, pageCenterX, pageCenterY, snapTargetRects);
        }

        protected virtual void UpdatePosition(FrameworkElement view, double deltaX, double deltaY)
        {
            Canvas.SetLeft(view, Canvas.GetLeft(view) + deltaX);
            Canvas.SetTop(view, Canvas.GetTop(view) + deltaY);
        }

        private void OnMouseUp()
        {
            // Clearing the point makes moves without a new press do nothing; capture is released
            // before completion is reported and the guide lines are removed.
            _lastDownPoint = null;
            ReleaseMouseCapture();
            OnDragMoveCompleted();
            _guideLines?.Detach();
            _guideLines = null;
        }

        Rect? _lastRect;
        private void OnDragMoveStart()
        {
            try
            {
                var dataContext = DataContext as DocumentElementViewModel;
                if (dataContext != null)
                {
                    // The rectangle before the drag is kept so completion can tell whether
                    // anything moved. Exceptions are logged rather than rethrown, so a failure
                    // doesn't interrupt mouse handling.
                    _lastRect = dataContext.DisplayRect;
                    dataContext.OwnerDocument.SelectedElements.OnDragMoveStart();
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        private void OnDragMoveCompleted()
        {
            try
            {
                var dataContext = DataContext as DocumentElementViewModel;
                if (dataContext != null)
                {
                    var newRect = dataContext.DisplayRect;
                    if (_lastRect != null)
                    {
                        // OnDragMoveEnd is called only when the rectangle changed, so a plain
                        // click reports no move; if the start failed, _lastRect is null and
                        // nothing is reported.
                        if (newRect != _lastRect.Value)
                        {
                            dataContext.OwnerDocument.SelectedElements.OnDragMoveEnd();
                        }
                    }

                }
                // Reset so the next drag compares against its own starting rectangle.
                _lastRect = null;

                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }
        #endregion

    }
}
