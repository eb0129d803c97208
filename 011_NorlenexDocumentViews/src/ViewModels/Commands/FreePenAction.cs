/*
 * Lets the user draw a freehand path on an adorner over the editor's items panel, then turns the
 * drawn points into a carving-path SVG element that is added through the editor's AddCommand. The
 * constructor creates the adorner and puts it on the adorner layer. Start hooks pointer releases
 * on the window. The drawing ends when the adorner reports that drawing is complete, when any
 * pointer is released on the window, or when the document is about to be saved. Exit is guarded by
 * _isExited, so the element is built and the handlers are unhooked only once.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Edit.Adorners;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.VectorElements;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Paths;

using norlenex.util;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Commands
{
    public class FreePenAction : EditAction
    {
        FreePenAdorner _drawPathAdorner;
        Window _window;
        /// <summary>
        /// Guards Exit, which can be reached from draw completion, a window pointer release and the
        /// base class, so that its work runs only once.
        /// </summary>
        bool _isExited;

        public FreePenAction(DocumentEditor editor) : base(editor)
        {
            _drawPathAdorner = new FreePenAdorner(editor.ItemsPanel);
            _drawPathAdorner.View.DrawCompleted += View_DrawCompleted;
            var adornerLayer = GetAdornerLayer();
            if (adornerLayer != null)
            {
                adornerLayer.Children.Add(_drawPathAdorner);
            }
        }

        protected override void DocumentPreviewSave(object sender, EventArgs e)
        {
            // Commits the in-progress path as an element before the base save handling runs.
            EndDraw();
            base.DocumentPreviewSave(sender, e);
        }

        void View_DrawCompleted(object sender, EventArgs e)
        {
            // Unsubscribes first so that a second completion event cannot call Exit again.
            _drawPathAdorner.View.DrawCompleted -= View_DrawCompleted;
            Exit();
        }

        public override void Start()
        {
            base.Start();
            _window = this.Editor.GetWindow();
            // Removing before adding keeps a single subscription even if Start runs more than
            // once.
            _window.PointerReleased -= Window_PreviewMouseRightButtonUp;
            _window.PointerReleased += Window_PreviewMouseRightButtonUp;
        }

        /// <summary>
        /// Although the name suggests otherwise, this handler is attached to PointerReleased and so
        /// runs for a release of any button.
        /// </summary>
        private void Window_PreviewMouseRightButtonUp(object sender, PointerReleasedEventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Removes the adorner and, only when the drawn path is valid, builds the smallest path
        /// geometry from its points; the element is placed at that geometry's bounding rectangle
        /// and uses the geometry's string form as its path data.
        /// </summary>
        private void EndDraw()
        {
            if (_drawPathAdorner != null)
            {
                var adornerLayer = GetAdornerLayer();
                if (adornerLayer != null)
                {
                    adornerLayer.Children.Remove(_drawPathAdorner);
                }
                if (_drawPathAdorner.View.ViewModel.IsValid)
                {
                    List<Point> points = _drawPathAdorner.View.GetPoints();
                    PathGeometryInfo geometryInfo = new PathGeometryBuilder().GetSmallestPathGeometry(points);
                    Rect rect = geometryInfo.Rect;
                    String data = geometryInfo.ToString();
                    SVGElement element = new SVGElement()
                    {
                        Left = rect.Left,
                        Top = rect.Top,
                        Width = rect.Width,
                        Height = rect.Height,
                        Data = data
                    };
                    element.IsCarvingPath = true;
                    if (this.Editor.AddCommand != null)
                    {
                        this.Editor.AddCommand.Execute(element);
                    }
                }
                // Clearing the adorner makes later calls, for example a save after Exit, do
                // nothing.
                _drawPathAdorner = null;
            }
        }

        public override void Exit()
        {
            if (_isExited) return;
            _isExited = true;

            EndDraw();
            if (_window != null)
            {
                _window.PointerReleased -= Window_PreviewMouseRightButtonUp;
            }
            base.Exit();
        }
    }
}
