/*
 * Hosts one document element on the edit canvas and turns pointer input on it into dragging,
 * entering edit mode and rotation. A press on a selected element is classified by
 * ElementEditPointerInteraction. A drag records this element's display position and the start
 * Left/Top of every selected, unlocked sibling, then captures the pointer. Each move shifts all of
 * them by the same offset, snapped only for a single selection whose angle is a multiple of 90.
 * Release or capture loss clears the Canvas offsets and writes the final Left/Top into each view
 * model. Edit mode swaps ContentPanel for EditModePanel using a template looked up by view model
 * type, and table view models are watched so the selection frame tracks their border thickness.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Transformation;
using Avalonia.Platform;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Norlenex.Document.Views.Edit.Adorners;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Document.Views.ViewModels.Tables;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using static Norlenex.Document.Views.Edit.Adorners.GuideLines;

namespace Norlenex.Document.Views.Edit
{
    public partial class DocumentElementEditContainer : DocumentElementEditContainerBase
    {

        /// <summary>
        /// 缓存旋转中心（缩放开始时的中心点）
        /// </summary>
        private Point _rotateCenter;

        /// <summary>
        /// 是否正在缩放
        /// </summary>
        private bool _isResizing;

        private string _resizeDirection = "";

        // 缩放开始时的位置和大小（按当前缩放角度感知）
        private double _originalWidth;
        private double _originalHeight;
        private double _originalLeft;
        private double _originalTop;
        private Point _resizeStartPoint;
        private Avalonia.Point _rotateCenterInParent;

        private Avalonia.Controls.Primitives.Thumb _activeResizeThumb;
        private Avalonia.Rect _resizeStartBounds;
        private double _resizeStartAngle;
        private Avalonia.Point _resizeStartPosition;

        private DocumentElementViewModel? ViewModel;

        /// <summary>
        /// Pointer position in the parent panel when the drag began, in the same coordinate space
        /// as the positions read in MoveThumb; null outside a drag, which makes MoveThumb return
        /// early.
        /// </summary>
        private Point? _lastDownPoint;
        /// <summary>
        /// DisplayLeft/DisplayTop of this element at drag start; every pointer offset and snap
        /// result is measured from these two values.
        /// </summary>
        private double mouseDownLeft;
        private double mouseDownTop;
        /// <summary>
        /// Last baseline position after snapping. It serves both as the reference for the
        /// half-pixel movement threshold and as the final position written to the view models when
        /// the drag ends.
        /// </summary>
        private double _snapLeftCache;
        private double _snapTopCache;
        private bool _isSnapped;
        private bool _isDragging;
        /// <summary>
        /// Keeps AttachMoveInput from subscribing the pointer handlers more than once.
        /// </summary>
        private bool _isMoveInputAttached;
        /// <summary>
        /// Re-entry guard for EndDragMove, for example when releasing capture raises
        /// PointerCaptureLost during the same call.
        /// </summary>
        private bool _isEndingDrag;
        /// <summary>
        /// Maps each container moved by the current drag to its view model Left/Top at drag start;
        /// null when no drag is running.
        /// </summary>
        private Dictionary<DocumentElementEditContainer, Point>? _dragStartPositions;

        private double _startWidth;
        private double _startHeight;
        private double _startLeft;
        private double _startTop;
        private Point _startPoint;
        private bool _isRotating;

        public DocumentElementEditContainer()
        {
            InitializeComponent();
            // 设置初始 Cursor（非旋转状态为 SizeAll）
            this.Cursor = new Cursor(StandardCursorType.SizeAll);
            // ✅ 重要：将 RenderTransformOrigin 设置为中心点
            // 这样 Setter 中的 RotateTransform.Angle = 90 表示绕中心顺时针旋转 90°
            this.RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative);
            // The icon is assigned only when both the image control and the bitmap exist, so a
            // failed load leaves the image empty instead of throwing.
            if (RotateIconImage != null && RotateIconBitmap != null)
            {
                RotateIconImage.Source = RotateIconBitmap;
            }
            // Tunnel routing lets these handlers see presses and releases on the rotate thumb
            // before the thumb's own bubbling handlers can mark them handled.
            ThumbRotate.AddHandler(
                InputElement.PointerPressedEvent,
                OnRotatePointerPressed,
                RoutingStrategies.Tunnel);

            ThumbRotate.AddHandler(
                InputElement.PointerReleasedEvent,
                OnRotatePointerReleased,
                RoutingStrategies.Tunnel);
            // The thumb's drag: the angle's undo baseline, the snap and the undo step.
            ThumbRotate.DragStarted += OnRotateStarted;
            ThumbRotate.DragCompleted += RotateThumb_DragCompleted;
            SubscribeResizeHandles();
            AttachMoveInput();
            // Margin, frame inset and table watcher depend on both the named parts and the
            // DataContext, so they run on Loaded and again on every DataContext change.
            Loaded += DocumentElementEditContainer_Loaded;
            DataContextChanged += DocumentElementEditContainer_DataContextChanged;


        }

        /// <summary>
        /// Detaches first so a previously watched table stops driving this container, then
        /// recomputes layout for the new context and subscribes only if it is a table.
        /// </summary>
        private void DocumentElementEditContainer_DataContextChanged(object? sender, EventArgs e)
        {
            DetachTableBorderThicknessWatcher();
            UpdateContentPanelMargin();
            UpdateSelectionFrameForTable();
            AttachTableBorderThicknessWatcher();
        }

        /// <summary>
        /// Returns null when the asset is missing or loading throws, so callers must handle a null
        /// bitmap; the stream is disposed once the bitmap has been built from it.
        /// </summary>
        private static Bitmap? LoadRotateIcon()
        {
            try
            {
                var uri = new Uri("avares://norlenex.Editor/Views/Themes/Images/rotate.png");
                if (!AssetLoader.Exists(uri))
                {
                    return null;
                }

                using var stream = AssetLoader.Open(uri);
                return new Bitmap(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }


        public double RotateAngle { get; set; } = 0.0;


        /// <summary>
        /// Shaped like a coercion callback: it returns the value unchanged and, only when
        /// HasEditMode is true, switches panels as a side effect, showing the edit template for
        /// true and restoring the content for false.
        /// </summary>
        private static bool OnIsEditingChanged(AvaloniaObject @object, bool arg2)
        {
            var element = @object as DocumentElementEditContainer;
            if (element != null)
            {
                if (element.HasEditMode)
                {
                    if (arg2)
                    {
                        element.ShowEditMode();

                    }
                    else
                    {
                        element.ExitEditMode();
                    }
                }
            }
            return arg2;
        }

        /// <summary>
        /// SetCurrentValue changes the value without replacing an existing binding on the property;
        /// the same applies to the setters below.
        /// </summary>
        public bool CanUpdateHeight
        {
            get => GetValue(CanUpdateHeightProperty);
            set => SetCurrentValue(CanUpdateHeightProperty, value);
        }

        public bool CanUpdateWidth
        {
            get => GetValue(CanUpdateWidthProperty);
            set => SetCurrentValue(CanUpdateWidthProperty, value);
        }

        /// <summary>
        /// After setting, the branch reads IsEditing back instead of using value, so it follows
        /// whatever value the property actually holds.
        /// </summary>
        public bool IsEditing
        {
            get => GetValue(IsEditingProperty);
            set
            {
                SetCurrentValue(IsEditingProperty, value);
                if (HasEditMode)
                {
                    if (IsEditing)
                        ShowEditMode();
                    else
                        ExitEditMode();
                }
            }
        }

        public bool HasEditMode
        {
            get => GetValue(HasEditModeProperty);
            set => SetCurrentValue(HasEditModeProperty, value);
        }

        private Point _rotateStartPoint;
        private double _startAngle;


        private double _initialRotateAngle;
        private Avalonia.Point _rotationCenter;
        private Vector startVector;
        private double startAngle;

        /// <summary>
        /// Redraws only when Width or Height changes to a nonzero value; a change to zero does not
        /// invalidate.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if ((change.Property == Layoutable.WidthProperty && (double)change.NewValue != 0) ||
                (change.Property == Layoutable.HeightProperty && (double)change.NewValue != 0))
            {
                this.InvalidateVisual();
            }
        }
        /// <summary>
        /// Looks up a resource keyed by the view model's type name. For example, a
        /// TextElementViewModel context looks for "EditTemplate.TextElementViewModel". If the
        /// resource is missing or is not an IDataTemplate, the panels stay as they are, though the
        /// cursor has already changed to Arrow.
        /// </summary>
        private void ShowEditMode()
        {

            if (this.DataContext != null)
            {
                this.ContentPanel.Cursor = new Cursor(StandardCursorType.Arrow);
            }
            if (this.DataContext != null)
            {
                var type = this.DataContext.GetType();
                var editTemplateKey = $"EditTemplate.{type.Name}";
                if (this.TryFindResource(editTemplateKey, out var resource))
                {
                    if (resource is IDataTemplate editTemplate)
                    {
                        var view = this.DataContext as DocumentElementViewModel;
                        view.IsEditing = true;
                        EditModePanel.ContentTemplate = editTemplate;
                        EditModePanel.Content = view;
                        EditModePanel.IsVisible = true;
                        ContentPanel.IsVisible = false;
                    }
                }


            }
        }
        /// <summary>
        /// Passes the point to the view model; when the context is not a DocumentElementViewModel,
        /// nothing happens.
        /// </summary>
        public void OnStartEdit(Point point)
        {
            var data = this.DataContext as DocumentElementViewModel;
            data?.OnStartEdit(point);

        }
        /// <summary>
        /// Clearing Content drops the edit view built from the template, and the SizeAll cursor
        /// signals that the element can be moved again.
        /// </summary>
        private void ExitEditMode()
        {
            (this.DataContext as DocumentElementViewModel).IsEditing = false;
            EditModePanel.IsVisible = false;

            ContentPanel.IsVisible = true;
            EditModePanel.Content = null;
            this.ContentPanel.Cursor = new Cursor(StandardCursorType.SizeAll);
        }

        /// <summary>
        /// Tables forward the tap point without setting IsEditing. Other elements set IsEditing
        /// first so the edit template is shown before OnStartEdit receives a point relative to
        /// ContentPanel.
        /// </summary>
        private void Target_MouseDoubleClick(object sender, TappedEventArgs e)
        {
            if (!this.HasEditMode)
                return;
            if (this.DataContext is TableViewModel)
            {
                OnStartEdit(e.GetPosition(ContentPanel));
                return;

            }
            IsEditing = true;


            OnStartEdit(e.GetPosition(ContentPanel));


        }
        /// <summary>
        /// Ignores presses other than left button, presses during a resize or rotation, and presses
        /// on unselected elements.
        /// </summary>
        private void MoveThumb_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
        {
            var pointer = e.GetCurrentPoint(this);
            if (!pointer.Properties.IsLeftButtonPressed)
                return;
            if (_isResizing || _isRotating)
                return;
            if (!this.IsSelected)
                return;


            // The decision uses edit capability, whether the context is a table, and the click
            // count, so a repeated click can enter edit mode where a single click starts a move.
            var press = ElementEditPointerInteraction.ResolveSelectedPress(
                HasEditMode,
                DataContext is TableViewModel,
                e.ClickCount
            );
            if (press == ElementPointerAction.EnterEditMode)
            {
                IsEditing = true;
                OnStartEdit(e.GetPosition(ContentPanel));
                e.Handled = true;
                return;
            }
            // Only BeginDragMove starts a drag; every other result leaves the press to other
            // handlers.
            if (press != ElementPointerAction.BeginDragMove)
                return;
            // For tables, the number of selected cells decides whether this press may move the
            // whole table; if not, the press is left unhandled.
            if (this.DataContext is Norlenex.Document.Views.ViewModels.Tables.TableViewModel table)
            {
                var cellCount = table.SelectedCells.Count;
                if (!norlenex.Util.TableLayout.TablePointerInteraction.ShouldDragMoveTable(cellCount))
                {
                    return;
                }
            }

            OnDragMoveStart(e);
            e.Handled = true;
        }

        /// <summary>
        /// Public entry point that refuses to start when the element is locked, in edit mode,
        /// already dragging, has no visual parent, or has no view model. The cursor is set before
        /// the view model check.
        /// </summary>
        public void OnDragMoveStart(PointerEventArgs e)
        {
            if (IsLocked)
                return;
            if (this.IsEditing)
                return;

            if (_isDragging)
                return;

            var parent = this.Parent as Visual;
            if (parent == null) return;
            var parentEditPanel = parent as DocumentElementsEditPanel;

            // 设置拖动 Cursor
            this.Cursor = new Cursor(StandardCursorType.SizeAll);

            // 记录起点
            var vm = this.DataContext as DocumentElementViewModel;
            if (vm == null)
            {
                return;
            }
            mouseDownLeft = vm.DisplayLeft;
            mouseDownTop = vm.DisplayTop;

            // The press point is measured against the parent, which is the same reference
            // MoveThumb uses for the current position.
            _lastDownPoint = e.GetPosition(parent);
            // 2. 收集所有选中元素的起始位置
            _dragStartPositions = new Dictionary<DocumentElementEditContainer, Point>();
            // When the parent is not a DocumentElementsEditPanel, no siblings are collected and
            // only this element is tracked below.
            if (parentEditPanel != null)
                foreach (var element in parentEditPanel.Children.OfType<DocumentElementEditContainer>())
                {
                    if (element.IsSelected && !element.IsLocked)
                    {
                        var elementVM = element.DataContext as DocumentElementViewModel;
                        if (elementVM != null)
                        {
                            _dragStartPositions[element] = new Point(elementVM.Left, elementVM.Top);
                        }
                    }
                }
            // 如果当前元素未被选中（比如多选拖动时），确保它也会被移动
            if (!_dragStartPositions.ContainsKey(this))
            {
                _dragStartPositions[this] = new Point(vm.Left, vm.Top);
            }
            // The flag is set before capture so pointer events arriving through the capture are
            // already treated as part of the drag; capture keeps moves coming here after the
            // pointer leaves the element.
            _isDragging = true;
            e.Pointer.Capture(this);

            _guideLines = new GuideLines(parentEditPanel);


            // Records the start rectangle and notifies the selection before the first move changes
            // any position.
            OnDragMoveStart();

            // 初始化吸附缓存
            _snapLeftCache = mouseDownLeft;
            // Starting the cache at the press position means movements under half a pixel from the
            // press are ignored by MoveThumb.
            _snapTopCache = mouseDownTop;
            _isSnapped = false
                ;


        }
        private void DocumentElementEditContainer_Loaded(object? sender, RoutedEventArgs e)
        {
            UpdateContentPanelMargin();
            UpdateSelectionFrameForTable();
            AttachTableBorderThicknessWatcher();
        }

        private TableViewModel? _watchedTable;

        /// <summary>
        /// Does nothing unless the context is a table that differs from the one already watched, so
        /// at most one PropertyChanged subscription exists at a time.
        /// </summary>
        private void AttachTableBorderThicknessWatcher()
        {
            if (DataContext is not TableViewModel table || ReferenceEquals(_watchedTable, table))
            {
                return;
            }

            DetachTableBorderThicknessWatcher();
            _watchedTable = table;
            _watchedTable.PropertyChanged += Table_PropertyChanged;
        }

        private void DetachTableBorderThicknessWatcher()
        {
            if (_watchedTable == null)
            {
                return;
            }

            _watchedTable.PropertyChanged -= Table_PropertyChanged;
            _watchedTable = null;
        }

        /// <summary>
        /// Only a BorderThickness change affects the frame inset; other table property changes are
        /// ignored.
        /// </summary>
        private void Table_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TableViewModel.BorderThickness))
            {
                UpdateSelectionFrameForTable();
            }
        }

        /// <summary>
        /// 根据当前元素类型，动态调整 ContentPanel 的边距
        /// </summary>
        private void UpdateContentPanelMargin()
        {
            if (ContentPanel == null)
                return;

            var dc = DataContext;
            // The type flags decide whether the edit box is active, and the margin is derived from
            // that single result.
            var editBoxActive = norlenex.Util.TextEditBoxLayout.ShouldFlushContentToEditBox(
                dc is TableViewModel,
                dc is TextElementViewModel,
                dc is BarCodeViewModel,
                this.DataContext is CombinationViewModel);

            ContentPanel.Margin = norlenex.Util.TextEditBoxLayout.GetContentPanelMargin(editBoxActive);
        }

        private void UpdateSelectionFrameForTable()
        {
            if (SelectionFrame == null)
                return;

            if (DataContext is TableViewModel table)
            {
                // Half the border thickness, clamped at zero; a thickness of 3 gives a 1.5 inset
                // on every side, and a negative thickness gives 0.
                var delta = System.Math.Max(0, table.BorderThickness / 2d);
                SelectionFrame.Margin = new Thickness(delta);
                return;
            }

            // Non-table contexts reset the inset so a container whose context switches away from a
            // table does not keep the old margin.
            SelectionFrame.Margin = new Thickness(0);
        }
        /// <summary>
        /// Presses on the element start a drag move; a double tap starts editing.
        /// </summary>
        private void AttachMoveInput()
        {
            if (_isMoveInputAttached)
                return;
            _isMoveInputAttached = true;
            PointerPressed += MoveThumb_MouseLeftButtonDown;
            PointerMoved += MoveThumb_MouseMove;
            PointerReleased += MoveThumb_MouseLeftButtonUp;
            PointerCaptureLost += MoveThumb_PointerCaptureLost;
            DoubleTapped += Target_MouseDoubleClick;
        }

        /// <summary>
        /// Handles the release only while a drag is active, so ordinary clicks keep routing
        /// normally.
        /// </summary>
        private void MoveThumb_MouseLeftButtonUp(object? sender, PointerReleasedEventArgs e)
        {
            if (!_isDragging)
                return;

            EndDragMove(e);
            e.Handled = true;
        }

        /// <summary>
        /// Capture is already gone here, so the drag ends without releasing it, while positions are
        /// still synced and guide lines removed.
        /// </summary>
        private void MoveThumb_PointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
        {
            if (!_isDragging)
                return;

            EndDragMove(null, releaseCapture: false);
        }
        private void MoveThumb_MouseMove(object sender, PointerEventArgs e)
        {
            if (!_isDragging || IsLocked || this.IsEditing)
                return;

            this.MoveThumb(e);
        }

        /// <summary>
        /// Worked example: mouseDownLeft 100, mouseDownTop 100, press at (50,50) and current
        /// (62,45) give baseline (112,95). If snapping adjusts X by -2, the baseline becomes 110,
        /// so the delta is (10,-5) and every tracked container moves by that amount from its own
        /// start position.
        /// </summary>
        public void MoveThumb(PointerEventArgs e)
        {
            if (!_isDragging)
                return;

            var view = this.DataContext as DocumentElementViewModel;
            var parent = this.Parent as DocumentElementsEditPanel;

            if (view == null || parent == null || !_lastDownPoint.HasValue || _dragStartPositions == null)
                return;

            Point current = e.GetPosition(parent);

            // 判断是否需要元素级吸附：
            // 父元素为自动宽度时不吸附
            // 多选不吸附
            // 含旋转角度的元素不吸附（旋转后 DisplayRect 与视觉位置不匹配）
            bool canSnap = (view.Parent == null || !view.Parent.IsAutoWidth) &&
                           view.OwnerDocument.SelectedElements.Count == 1 &&
                           view.RotateAngle % 90 == 0;

            // 计算拖拽基准位置（鼠标移动产生的偏移）
            double mouseOffsetX = current.X - _lastDownPoint.Value.X;
            double mouseOffsetY = current.Y - _lastDownPoint.Value.Y;

            double baselineLeft = mouseDownLeft + mouseOffsetX;
            double baselineTop = mouseDownTop + mouseOffsetY;

            // 小位移不触发吸附更新
            if (Math.Abs(baselineLeft - _snapLeftCache) < 0.5 &&
                Math.Abs(baselineTop - _snapTopCache) < 0.5)
            {
                // For example, a cache of 112 and a new baseline of 112.3 is below the threshold
                // on both axes, so the cache, positions and guide lines stay unchanged.
                return;
            }

            var displayRect = view.DisplayRect;
            var designerW = parent.Bounds.Width;
            var designerH = parent.Bounds.Height;
            // The panel center is passed to the guide lines for display only; it does not feed
            // into the snap adjustment.
            double parentCenterX = designerW / 2;
            double parentCenterY = designerH / 2;

            IEnumerable<Rect>? otherElementRects = null;
            // The query is lazy, so it is enumerated both here and in ShowMultiple, and each
            // enumeration reads the siblings' current DisplayRect.
            if (canSnap)
            {
                // 吸附候选：其他元素 + 设计器边界
                otherElementRects = parent.Children
                    .OfType<DocumentElementEditContainer>()
                    .Where(x => x != this)
                    .Select(x => x.DataContext)
                    .OfType<DocumentElementViewModel>()
                    .Select(x => x.DisplayRect);

                var currentRect = new Rect(baselineLeft, baselineTop, displayRect.Width, displayRect.Height);
                var designerRect = new Rect(0, 0, parent.Bounds.Width, parent.Bounds.Height);
                var targets = otherElementRects.Concat(new[] { designerRect });

                // Snap candidates include the panel's own bounds, so edges can also snap to the
                // designer border; the returned adjustments are added to the baseline.
                if (GuideLines.IsNeedSnap(currentRect, targets, out var adjustX, out var adjustY))
                {
                    baselineLeft += adjustX;
                    baselineTop += adjustY;
                }
            }

            // 缓存微调后的基准值
            _snapLeftCache = baselineLeft;
            _snapTopCache = baselineTop;

            // 单选/多选统一：所有选中元素跟随基准位置同步移动
            double deltaX = baselineLeft - mouseDownLeft;
            double deltaY = baselineTop - mouseDownTop;

            // Containers that were deselected or locked after the drag began are skipped and stay
            // where they last were.
            foreach (var kvp in _dragStartPositions)
            {
                var container = kvp.Key;
                if (!container.IsSelected || container.IsLocked)
                    continue;

                var startPos = kvp.Value;
                // Only the Canvas attached properties change during the drag; the view model is
                // updated once, when the drag ends.
                container.SetValue(Canvas.LeftProperty, startPos.X + deltaX);
                container.SetValue(Canvas.TopProperty, startPos.Y + deltaY);
            }

            // 可吸附时才显示辅助线；传入其他元素 rect
            if (canSnap)
            {
                var resultRect = new Rect(baselineLeft, baselineTop, displayRect.Width, displayRect.Height);
                // The null-forgiving operator holds because otherElementRects is always assigned
                // whenever canSnap is true.
                _guideLines?.ShowMultiple(resultRect, parentCenterX, parentCenterY, otherElementRects!);
            }
        }

        /// <summary>
        /// An unset Canvas position reads as NaN and is treated as 0; for example, Left NaN with
        /// deltaX 5 becomes 5.
        /// </summary>
        protected virtual void UpdatePosition(Control view, double deltaX, double deltaY)
        {
            var left = Canvas.GetLeft(view);
            if (double.IsNaN(left))
            {
                left = 0;
            }
            var top = Canvas.GetTop(view);
            if (double.IsNaN(top))
            {
                top = 0;
            }
            view.SetValue(Canvas.LeftProperty, left + deltaX);
            view.SetValue(Canvas.TopProperty, top + deltaY);
        }
        /// <summary>
        /// The order matters: the flags are cleared, the final positions are written to the view
        /// models, capture is released, and then OnDragMoveCompleted compares the view model's
        /// rectangle after the new Left/Top are in place.
        /// </summary>
        private void EndDragMove(PointerEventArgs? e, bool releaseCapture = true)
        {
            if (!_isDragging || _isEndingDrag)
                return;

            _isEndingDrag = true;
            try
            {
                // Clearing the flag before releasing capture makes the capture-lost handler return
                // immediately when the release triggers it.
                _isDragging = false;
                _lastDownPoint = null;

                SyncDragPositionsToViewModel();

                if (releaseCapture)
                {
                    // The capture-lost path passes no event args, and the null-conditional
                    // operator skips the release there.
                    e?.Pointer.Capture(null);
                }

                OnDragMoveCompleted();

                _guideLines?.Detach();
                _guideLines = null;
                _dragStartPositions = null;

            }
            finally
            {
                // Reset in finally so an exception during sync or completion does not leave later
                // drags unable to end.
                _isEndingDrag = false;
            }
        }

        /// <summary>
        /// 将拖拽过程中写入 Canvas.Left/Top 的最终坐标同步回 ViewModel
        /// </summary>
        private void SyncDragPositionsToViewModel()
        {
            if (_dragStartPositions == null)
            {
                return;
            }

            // Uses the snapped cache rather than the last pointer position, so the final position
            // matches what was drawn. For example, a cache of 110 with mouseDownLeft 100 gives
            // deltaX 10, and a start Left of 40 becomes 50.
            double deltaX = _snapLeftCache - mouseDownLeft;
            double deltaY = _snapTopCache - mouseDownTop;

            foreach (var kvp in _dragStartPositions)
            {
                var container = kvp.Key;
                if (!container.IsSelected || container.IsLocked)
                {
                    continue;
                }

                var vm = container.DataContext as DocumentElementViewModel;
                if (vm == null)
                {
                    continue;
                }

                var startPos = kvp.Value;
                var newLeft = startPos.X + deltaX;
                var newTop = startPos.Y + deltaY;

                // 清除拖拽期间写入的 Canvas.Left/Top，防止与 ViewModel 基准位置重复叠加
                container.ClearValue(Canvas.LeftProperty);
                container.ClearValue(Canvas.TopProperty);

                vm.Left = newLeft;
                vm.Top = newTop;
            }
        }

        private void OnMouseUp(PointerEventArgs e)
        {
            EndDragMove(e);
        }


        /// <summary>
        /// 记录拖拽开始时的矩形位置
        /// </summary>
        private Rect? _lastRect;

        /// <summary>
        /// 缓存初始角度
        /// </summary>
        private double _initialAngle;



        /// <summary>
        /// Stores the start rectangle for the change check at the end. Exceptions are logged rather
        /// than thrown, so the drag still starts if notification fails.
        /// </summary>
        private void OnDragMoveStart()
        {
            try
            {
                var view = this.DataContext as DocumentElementViewModel;
                if (view != null)
                {
                    _lastRect = view.DisplayRect;
                    view.OwnerDocument.SelectedElements.OnDragMoveStart();
                }
            }
            catch (Exception ex)
            {
                norlenex.Util.Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// The drag end is reported to the selection only when the rectangle actually changed, so a
        /// press and release without movement reports nothing. The cursor is reset to Arrow even
        /// when there is no view model.
        /// </summary>
        private void OnDragMoveCompleted()
        {
            try
            {
                var view = this.DataContext as DocumentElementViewModel;
                if (view != null)
                {
                    var currentRect = view.DisplayRect;
                    // 判断矩形是否发生实际改变
                    if (_lastRect.HasValue && currentRect != _lastRect.Value)
                    {
                        view.OwnerDocument.SelectedElements.OnDragMoveEnd();
                    }
                }
                _lastRect = null;
                // 恢复默认 Cursor
                this.Cursor = new Cursor(StandardCursorType.Arrow);
            }
            catch (Exception ex)
            {
                norlenex.Util.Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// 开始旋转
        /// </summary>
        private void OnRotateStarted(object? sender, VectorEventArgs e)
        {
            // Locked elements do not begin rotating; otherwise the view model is flagged as
            // rotating before any angle change.
            if (IsLocked)
                return;
            var vm = this.DataContext as DocumentElementViewModel;
            vm.IsRotating = true;

            var rotationCenter =
                this.TranslatePoint(
                         new Point(this.Bounds.Width / 2, this.Bounds.Height / 2),
                         (this.Parent as Control))
                     .Value;
            var rotateCenter =
    this.TranslatePoint(
             new Point(this.Bounds.Width / 2, this.Bounds.Height / 2),
             (this.Parent as Control));

            startVector = (Vector)(rotationCenter - rotateCenter).Value;
            // The starting angle is read from the current render transform.
            startAngle = this.GetRotateTransform().Angle;
            // Stores the view model's values before any angle changes.
            vm.SaveCurrentValues();
        }
        /// <summary>
        /// Clears the rotating flag and raises a change notification on the view model so listeners
        /// refresh after the rotation ends.
        /// </summary>
        private void RotateThumb_DragCompleted(object? sender, VectorEventArgs e)
        {
            var vm = this.DataContext as DocumentElementViewModel;
            vm.IsRotating = false;
            vm.OnPropertyChanged();
        }
    }
}
