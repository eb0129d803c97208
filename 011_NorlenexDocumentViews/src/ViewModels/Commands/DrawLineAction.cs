/*
 * Lets the user place a line by pressing on the layout canvas. The press adds the supplied line
 * view model to the document at the press point and selects it. The next pointer release ends the
 * action. Start hooks the press on the canvas and the release on the editor. Exit runs from that
 * release or from a right click through the base class; it gives a line narrower than 3 a default
 * width and unhooks every handler.
 */
using Avalonia;
using Avalonia.Input;
using norlenex.Util;
using System.Linq;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Document.Views.ViewModels.Commands {
    public class DrawLineAction : EditAction {
        private ILineViewModel _lineVM;
        private Point? _mouseDownPoint;
        public DrawLineAction(DocumentEditor editor, ILineViewModel lineVM) : base(editor) {
            _lineVM = lineVM;
            // 设置 Cursor
            if (_lineVM is DocumentElementViewModel element) {
                var elementCursor = element.GetCursor();
                // The element's own cursor is used when it has one; otherwise a cursor is built
                // from its model. A line view model that is not a DocumentElementViewModel leaves
                // DefaultCursor unset.
                DefaultCursor = elementCursor ?? CursorFactory.GetCursor(element.Model);
            }

        }

        public override void Start() {
            base.Start();
            if (DefaultCursor != null && Editor.LayoutCanvas != null) Editor.LayoutCanvas.Cursor = DefaultCursor;
            // Removing the handler before adding it keeps a second Start call from subscribing
            // twice.
            Editor.PointerReleased -= Editor_MouseLeftButtonUp;
            Editor.PointerReleased += Editor_MouseLeftButtonUp;
            // On the canvas in tunnel routing: the press draws the line even over another
            // element, which would otherwise take it (a selected element starts a drag).
            Editor.LayoutCanvas?.RemoveHandler(InputElement.PointerPressedEvent, _pressedHandler);
            Editor.LayoutCanvas?.AddHandler(InputElement.PointerPressedEvent, _pressedHandler, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        }
        /// <summary>
        /// The delegate is created once and cached, so AddHandler in Start and RemoveHandler in
        /// Exit get the same instance.
        /// </summary>
        private System.EventHandler<PointerPressedEventArgs> _pressedHandler => _pressed ??= Editor_MouseLeftButtonDown;
        private System.EventHandler<PointerPressedEventArgs> _pressed;
        private void Editor_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e) {
            // Any release ends the action, even one with no recorded press; in that case Exit only
            // unhooks.
            e.Pointer.Capture(null);
            Exit();
        }
        private void Editor_MouseLeftButtonDown(object sender, PointerPressedEventArgs e) {
            // The press goes on only when this check allows it, given the left-button state and
            // whether a press point is already recorded.
            if (!DrawLinePointerInteraction.ShouldBeginInsert(
                    e.Properties.IsLeftButtonPressed,
                    _mouseDownPoint.HasValue)) {
                return;
            }

            // Capturing to the editor keeps the release arriving at the editor when the pointer
            // leaves the canvas.
            e.Pointer.Capture(Editor);
            Editor.PointerMoved -= Editor_MouseMove;
            Editor.PointerMoved += Editor_MouseMove;
            Editor.Cursor = new Cursor(StandardCursorType.Arrow);

            // Start and end both take the press point, so the line begins with zero length; the
            // point is in ItemsPanel coordinates, the space the elements are placed in.
            _mouseDownPoint = e.GetPosition(Editor.ItemsPanel);
            _lineVM.StartPoint = _mouseDownPoint.Value;
            _lineVM.EndPoint = _mouseDownPoint.Value;
            var element = _lineVM as DocumentElementViewModel;
            _documentVM.Add(element);
            // The existing selection is cleared so the new line is the only selected element.
            element.OwnerDocument.CancelSelect();
            element.OwnerDocument.SelectedElements.Add(element);
            // Marking the press handled stops it from routing on to the element under the pointer.
            e.Handled = true;
        }

        private void Editor_MouseMove(object sender, PointerEventArgs e) {
        }

        public override void Exit() {
            if (_mouseDownPoint.HasValue) {
                var documentViewModel = Editor.DataContext as DocumentViewModel;
                var ele = _lineVM as DocumentElementViewModel;
                // A line narrower than 3 gets 30% of the document width and is laid flat: in a
                // document 800 wide it becomes 240 wide at angle 0.
                if (ele.Width < 3) {
                    ele.Width = documentViewModel.Width * 0.3;
                    ele.RotateAngle = 0;
                }
                // ToList takes a snapshot, so the loop does not enumerate the live collection
                // while IsSelected changes.
                documentViewModel.SelectedElements.ToList().ForEach(e => { e.IsSelected = false; });
                ele.IsSelected = true;
                
            }
            Editor.PointerMoved -= Editor_MouseMove;
            Editor.PointerReleased -= Editor_MouseLeftButtonUp;
            Editor.LayoutCanvas?.RemoveHandler(InputElement.PointerPressedEvent, _pressedHandler);
            // Clears the canvas cursor set in Start; base.Exit then clears the editor's cursor.
            if (Editor.LayoutCanvas != null) Editor.LayoutCanvas.Cursor = null;
            base.Exit();
        }

    }
}
