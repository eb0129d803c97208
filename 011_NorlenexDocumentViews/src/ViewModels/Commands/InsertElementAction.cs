/*
 * Places a new document element whose view model is created in drawing mode by the constructor.
 * Start hooks tunnelling press and release handlers on the layout canvas, plus top-level handlers
 * that cancel the insert when the user presses outside the canvas and outside popups. A left press
 * adds the element to its parent and selects it. A drag longer than two units then creates an
 * invisible rectangle-selection adorner, and each change to that rectangle moves and resizes the
 * element. The release finishes the insert through DrawCompletedCommand, while a right button or
 * an outside press cancels it through CancelDrawCommand. Outside presses count only after input is
 * armed, either by the first release in the window or by a callback posted at input priority.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Edit.Adorners;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.VectorElements;
using Norlenex.Document.Views.ViewModels.Paths;

using norlenex.Util;
using Norlenex.Documents.Elements;

namespace Norlenex.Document.Views.ViewModels.Commands
{

    public class InsertElementAction : EditAction
    {

        public DocumentElement TargetElement;
        private DocumentElementViewModel _elementVM;
        private const double MinStartRectSelectLength = 2;
        /// <summary>
        /// For tube-series documents the finished element is placed to the right of all existing
        /// elements instead of where the user drew it.
        /// </summary>
        bool _IsTubeSeries;
        /// <summary>
        /// The largest right edge among existing elements. Elements ending at 30 and 55 give 55,
        /// and an empty document gives 0.
        /// </summary>
        private double _lastMaxX;
        private TopLevel? _topLevel;

        /// <summary>
        /// Stays false until the first pointer release in the window or the posted callback in
        /// Start sets it; until then, presses outside the canvas do not cancel the insert.
        /// </summary>
        private bool _inputArmed;
        /// <summary>
        /// The delegates are stored so that the same instances can later be passed to
        /// RemoveHandler.
        /// </summary>
        private readonly EventHandler<PointerPressedEventArgs> _topLevelPressedHandler;
        private readonly EventHandler<PointerReleasedEventArgs> _topLevelReleasedArmHandler;
        private readonly EventHandler<PointerPressedEventArgs> _canvasPressedHandler;
        private readonly EventHandler<PointerReleasedEventArgs> _canvasReleasedHandler;

        public event EventHandler Inserted;

        /// <summary>
        /// Set by the left press that adds the element; Dispose uses it to decide whether an
        /// unplaced image view model is disposed.
        /// </summary>
        public bool IsInserted { get; private set; }

        public InsertElementAction(DocumentEditor editor, DocumentElement element) : base(editor)
        {
            this.TargetElement = element;
            var document = editor.DataContext as DocumentViewModel;
            var elementVM = document.GetViewModel(element, null, true);
            elementVM.IsDrawing = true;
            document.DrawingElement = elementVM;
            _elementVM = elementVM;
            this.DefaultCursor = elementVM.GetCursor();
            IsExitByRightClick = false;
            _IsTubeSeries = document.GetIsTubeSeriersJudge();
            if(_IsTubeSeries)
            {
                var documentVM = document;
                double max_X = 0.0;

                for (int i = 0, c = documentVM.Elements.Count; i < c; i++)
                {
                    var itemDCVM = documentVM.Elements[i];
                    max_X = Math.Max(max_X, itemDCVM.Left + itemDCVM.Width);
                }
                _lastMaxX = max_X;
            }

            _topLevelPressedHandler = TopLevel_PointerPressed;
            _topLevelReleasedArmHandler = TopLevel_PointerReleasedArm;
            _canvasPressedHandler = DocumentElementsEditPanel_MouseLeftButtonDown;
            _canvasReleasedHandler = DocumentElementsEditPanel_MouseLeftButtonUp;
        }

        public override void Start()
        {
            base.Start();

            ApplyDrawingCursor();

            // Tunnel routing as for the release: the press places the element even over another
            // one, which would otherwise take it (a selected element starts a drag).
            this.Editor.LayoutCanvas.RemoveHandler(InputElement.PointerPressedEvent, _canvasPressedHandler);
            this.Editor.LayoutCanvas.AddHandler(
                InputElement.PointerPressedEvent,
                _canvasPressedHandler,
                RoutingStrategies.Tunnel,
                handledEventsToo: false);
            // Removing before adding prevents a double registration if Start runs again.
            this.Editor.LayoutCanvas.RemoveHandler(InputElement.PointerReleasedEvent, _canvasReleasedHandler);
            this.Editor.LayoutCanvas.AddHandler(
                InputElement.PointerReleasedEvent,
                _canvasReleasedHandler,
                RoutingStrategies.Tunnel,
                handledEventsToo: false);

            _inputArmed = false;

            _topLevel = TopLevel.GetTopLevel(this.Editor);
            if (_topLevel != null)
            {
                // Listening on both tunnel and bubble routes lets the first release anywhere in
                // the window arm input.
                _topLevel.AddHandler(
                    InputElement.PointerReleasedEvent,
                    _topLevelReleasedArmHandler,
                    RoutingStrategies.Tunnel | RoutingStrategies.Bubble,
                    handledEventsToo: false);
                // This press handler on the window is what cancels the insert when the user clicks
                // outside the canvas.
                _topLevel.AddHandler(
                    InputElement.PointerPressedEvent,
                    _topLevelPressedHandler,
                    RoutingStrategies.Tunnel,
                    handledEventsToo: false);
            }

            // If no release arrives first, input is armed once pending input has been processed.
            // The check skips the callback if the action has already exited or input was armed by
            // a release.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                if (IsExited || _inputArmed)
                {
                    return;
                }
                _inputArmed = true;
                if (_topLevel != null)
                {
                    _topLevel.RemoveHandler(InputElement.PointerReleasedEvent, _topLevelReleasedArmHandler);
                }
                this.ApplyDrawingCursor();
            }, Avalonia.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Sets the cursor on both the editor and the canvas, but does nothing after exit, so a
        /// late callback cannot bring the drawing cursor back.
        /// </summary>
        void ApplyDrawingCursor()
        {
            if (IsExited) return;
            this.Editor.Cursor = DefaultCursor;
            if (this.Editor.LayoutCanvas != null)
            {
                this.Editor.LayoutCanvas.Cursor = DefaultCursor;
            }
        }

        void TopLevel_PointerReleasedArm(object sender, PointerReleasedEventArgs e)
        {
            // Removes itself, so only the first release arms input.
            _inputArmed = true;
            if (_topLevel != null)
            {
                _topLevel.RemoveHandler(InputElement.PointerReleasedEvent, _topLevelReleasedArmHandler);
            }
            ApplyDrawingCursor();
        }

        void TopLevel_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Ignored before input is armed, after exit, and once the element has been placed.
            if (!_inputArmed || IsExited || IsInserted)
            {
                return;
            }

            if (e.Source is not Visual source)
            {
                return;
            }

            // Presses on the canvas are handled by the canvas handlers instead.
            if (IsInsideEditCanvas(source))
            {
                return;
            }

            // Presses inside a popup do not cancel the insert.
            if (IsInsidePopup(source))
            {
                return;
            }

            CancelInsert();
        }

        private bool IsInsideEditCanvas(Visual source)
        {
            var canvas = this.Editor.LayoutCanvas;
            if (canvas == null)
            {
                return false;
            }
            // True when the source is the canvas itself or any visual descendant of it.
            return ReferenceEquals(source, canvas) || canvas.IsVisualAncestorOf(source);
        }

        private static bool IsInsidePopup(Visual source)
        {
            // Walks up the visual parent chain from the source and stops at the first Popup or
            // OverlayPopupHost.
            for (Visual? v = source; v != null; v = v.GetVisualParent())
            {
                if (v is Popup || v is OverlayPopupHost)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unhooks the window and canvas handlers, runs CancelDrawCommand and exits; the IsExited
        /// guard keeps a second cancel from running the command again.
        /// </summary>
        private void CancelInsert()
        {
            if (IsExited)
            {
                return;
            }
            DetachTopLevelHandler();
            this.Editor.LayoutCanvas.PointerMoved -= DocumentElementsEditPanel_MouseMove;
            this.Editor.LayoutCanvas.RemoveHandler(InputElement.PointerReleasedEvent, _canvasReleasedHandler);

            if (this.Editor.CancelDrawCommand != null)
            {
                this.Editor.CancelDrawCommand.Execute(null);
            }

            Exit();
        }

        private void DetachTopLevelHandler()
        {
            if (_topLevel != null)
            {
                _topLevel.RemoveHandler(InputElement.PointerPressedEvent, _topLevelPressedHandler);
                _topLevel.RemoveHandler(InputElement.PointerReleasedEvent, _topLevelReleasedArmHandler);
                _topLevel = null;
            }
        }

        /// <summary>
        /// Unlike CancelInsert, this method does not check IsExited; it detaches all handlers and
        /// clears the canvas cursor.
        /// </summary>
        public override void Exit()
        {
            DetachTopLevelHandler();
            if (this.Editor.LayoutCanvas != null)
            {
                this.Editor.LayoutCanvas.Cursor = null;
            }
            this.Editor.LayoutCanvas.RemoveHandler(InputElement.PointerPressedEvent, _canvasPressedHandler);
            this.Editor.LayoutCanvas.RemoveHandler(InputElement.PointerReleasedEvent, _canvasReleasedHandler);
            base.Exit();
        }

        RectSelectionAdorner _rectSelectionAdorner;
        /// <summary>
        /// The press position in ItemsPanel coordinates. It is the origin of a drag, or the
        /// zero-size rectangle used when no drag happens.
        /// </summary>
        static Point _mouseDownPoint;

        void DocumentElementsEditPanel_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            if (e.Properties.IsLeftButtonPressed)
            {
                // The element is added to its parent on the press itself, so it exists even when
                // the user clicks without dragging.
                _elementVM.Parent.AddItem(_elementVM);
                IsInserted = true;
                _elementVM.OwnerDocument.CancelSelect();
                _elementVM.OwnerDocument.SelectedElements.Add(_elementVM);
                _elementVM.OwnerDocument.addElementToast(_elementVM);
                _mouseDownPoint = e.GetPosition(this.Editor.ItemsPanel);
                // The press is this action's: the element under it neither selects nor drags.
                e.Handled = true;
                // Elements that cannot be drawn are finished at once with a zero-size rectangle at
                // the press point.
                if (!_elementVM.IsDrawEnabled)
                {
                    OnMouseUp(e);
                    Exit();
                    return;
                }
                // Capturing the pointer keeps move and release events reaching the canvas when the
                // pointer leaves it during the drag.
                e.Pointer.Capture(this.Editor.LayoutCanvas);
                this.Editor.LayoutCanvas.PointerMoved -= DocumentElementsEditPanel_MouseMove;
                this.Editor.LayoutCanvas.PointerMoved += DocumentElementsEditPanel_MouseMove;
            }
            else if (e.Properties.IsRightButtonPressed)
            {
                e.Pointer.Capture(null);
                CancelInsert();
            }
        }

        void DocumentElementsEditPanel_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
        {
            // A release with no placing press before it is ignored.
            if (!IsInserted) return;
            if (e.InitialPressMouseButton == MouseButton.Left)
            {
                OnMouseUp(e);
                Exit();
            }
            else if (e.InitialPressMouseButton == MouseButton.Right)
            {
                e.Pointer.Capture(null);
                CancelInsert();
            }
        }

        /// <summary>
        /// Releases capture and unhooks the canvas handlers. It takes the final rectangle from the
        /// adorner, or uses a zero-size rectangle at the press point when there was no drag, and
        /// executes DrawCompletedCommand. It then raises Inserted even if no command is set, and
        /// ends drawing mode.
        /// </summary>
        void OnMouseUp(PointerEventArgs e)
        {
            e.Pointer.Capture(null);
            this.Editor.LayoutCanvas.PointerMoved -= DocumentElementsEditPanel_MouseMove;
            this.Editor.LayoutCanvas.RemoveHandler(InputElement.PointerPressedEvent, _canvasPressedHandler);
            this.Editor.LayoutCanvas.RemoveHandler(InputElement.PointerReleasedEvent, _canvasReleasedHandler);

            Rect selectedRect = new Rect();
            if (_rectSelectionAdorner != null)
            {
                selectedRect = _rectSelectionAdorner.SelectionView.SelectedRect;
                var adornerLayer = GetAdornerLayer();
                if (adornerLayer != null)
                {
                    adornerLayer.Children.Remove(_rectSelectionAdorner);
                }
                _rectSelectionAdorner = null;
            }
            else
            {
                selectedRect = new Rect(_mouseDownPoint.X, _mouseDownPoint.Y, 0, 0);
            }

            if (this.Editor.DrawCompletedCommand != null)
            {
                if (_IsTubeSeries)
                {
                    // In tube series the drawn rectangle is discarded; with _lastMaxX 55 the
                    // command receives Rect(55, 0, 0, 0).
                    selectedRect = new Rect(_lastMaxX, 0.0, 0, 0);
                }
                this.Editor.DrawCompletedCommand.Execute(selectedRect);

                if (_IsTubeSeries)
                {
                    this.Editor.ScaleToBestSize();
                }
            }

            if (Inserted != null)
            {
                Inserted(this, new EventArgs());
            }
            _elementVM.IsDrawing = false;
        }

        void DocumentElementsEditPanel_MouseMove(object sender, PointerEventArgs e)
        {
            // A move with the left button already up finishes the drawing through OnMouseUp,
            // without calling Exit.
            if (e.Properties.IsLeftButtonPressed)
            {
                var mousePosition = e.GetPosition(this.Editor.ItemsPanel);
                if (_rectSelectionAdorner == null)
                {
                    // A move from the press point of (1, 1) has length about 1.41 and starts no
                    // drag, while a move of (2, 0) does, so small jitter still counts as a click.
                    if (((Vector)(mousePosition - _mouseDownPoint)).Length >= MinStartRectSelectLength)
                    {
                        var adornerLayer = GetAdornerLayer();
                        if (adornerLayer != null)
                        {
                            _rectSelectionAdorner = new RectSelectionAdorner(this.Editor.ItemsPanel, _mouseDownPoint, mousePosition);
                            // The adorner is invisible; only its rectangle is used, and that
                            // rectangle drives the element through SelectedRectChanged.
                            _rectSelectionAdorner.SelectionView.Opacity = 0;
                            _rectSelectionAdorner.SelectionView.SelectedRectChanged += SelectionView_SelectedRectChanged;
                            _rectSelectionAdorner.SelectionView.SizeType = _elementVM.SizeType;
                            // Uniform sizing keeps the element's aspect ratio, for example 100 by
                            // 50 gives a ratio of 2. The ratio is not set when either size is
                            // zero.
                            if (_elementVM.SizeType == SizeType.Uniform && _elementVM.Height != 0 && _elementVM.Width != 0)
                            {
                                _rectSelectionAdorner.SelectionView.Ratio = _elementVM.Width / _elementVM.Height;
                            }
                            adornerLayer.Children.Add(_rectSelectionAdorner);
                        }
                    }
                    // The move that creates the adorner only sets its initial rectangle; later
                    // moves update it.
                    return;
                }
                else
                {
                    _rectSelectionAdorner.SelectionView.UpdateSelectedRect(mousePosition);
                }
            }
            else
            {
                OnMouseUp(e);
            }
        }

        void SelectionView_SelectedRectChanged(object sender, Rect newRect)
        {
            // The element always follows the rectangle's position, but its width and height change
            // only where the view model allows.
            _elementVM.Left = newRect.Left;
            _elementVM.Top = newRect.Top;
            if (_elementVM.CanUpdateWidth)
            {
                _elementVM.Width = newRect.Width;
            }
            if (_elementVM.CanUpdateHeight)
            {
                _elementVM.Height = newRect.Height;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // An image view model is disposed only if the element was never placed in the
            // document.
            if (!IsInserted && _elementVM is ImageViewModel)
            {
                (_elementVM as ImageViewModel).Dispose();
            }
        }
    }
}
