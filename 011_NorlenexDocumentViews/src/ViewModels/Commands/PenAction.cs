/*
 * Runs the pen tool: a PenAdorner over the items panel collects a new path, and each SVG path item
 * in the edit gets a PathEditAdorner, kept in a dictionary keyed by its container. EndDraw commits
 * both kinds of work. Edited paths are rebuilt as their smallest geometry, moved by the old bounds
 * and saved, and a valid drawn path becomes a new SVGElement passed to the editor's AddCommand. A
 * right-button release in the window, caught on the tunnelling route, ends the tool through Exit,
 * which commits through EndDraw and removes the adorners. Before a document save the pending
 * drawing is committed and a fresh pen adorner started.
 */
using norlenex.util;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.VectorElements;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Documents.Views.Edit.Adorners;
using System;
using System.Collections.Generic;
using Avalonia.Interactivity;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Commands
{
    /// <summary>
    /// 钢笔动作
    /// </summary>
    public class PenAction : EditAction
    {
        /// <summary>
        /// Collects the path being drawn; set to null once EndDraw has committed it, which lets
        /// AddDrawPathAdorner create a fresh one.
        /// </summary>
        private PenAdorner? _drawPathAdorner;
        private Window? _window;
        /// <summary>
        /// Edit adorner for each path item, added in OnStart and removed in OnExit or Exit.
        /// </summary>
        private Dictionary<Control, PathEditAdorner> _adorners = new();
        /// <summary>
        /// Starts with a pen adorner; if no adorner layer is found it is kept but not shown, and
        /// AddDrawPathAdorner will not add it later because the field is set.
        /// </summary>
        public PenAction(DocumentEditor editor)
            : base(editor)
        {
            _drawPathAdorner = new PenAdorner(editor.ItemsPanel);
            var adornerLayer = GetAdornerLayer();
            if (adornerLayer != null)
            {
                adornerLayer.Children.Add(_drawPathAdorner);
            }
        }
        /// <summary>
        /// Commits the current drawing and edits before the save, then opens a new pen adorner so
        /// drawing can go on afterwards.
        /// </summary>
        protected override void DocumentPreviewSave(object sender, System.EventArgs e)
        {
            EndDraw();
            AddDrawPathAdorner();
            base.DocumentPreviewSave(sender, e);
        }
        /// <summary>
        /// Returns early while an adorner is held, so Start after construction does not add a
        /// second one.
        /// </summary>
        private void AddDrawPathAdorner()
        {
            if (_drawPathAdorner != null)
            {
                return;
            }
            _drawPathAdorner = new PenAdorner(Editor.ItemsPanel);
            var adornerLayer = GetAdornerLayer();
            if (adornerLayer != null)
            {
                adornerLayer.Children.Add(_drawPathAdorner);
            }
        }
        /// <summary>
        /// Only SVG path items get an edit adorner, and none are made when there is no adorner
        /// layer.
        /// </summary>
        protected override void OnStart(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
        {
            base.OnStart(items, mirrorItems);
            var adornerLayer = GetAdornerLayer();
            if (adornerLayer != null)
            {
                foreach (var item in items)
                {
                    if (item.DataContext is SVGViewModel)
                    {
                        var adorner = new PathEditAdorner(item);
                        _adorners[item] = adorner;
                        adornerLayer.Children.Add(adorner);
                    }
                }
            }
        }
        protected override void OnExit(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
        {
            base.OnExit(items, mirrorItems);
            var adornerLayer = GetAdornerLayer();
            if (adornerLayer != null)
            {
                foreach (var item in items)
                {
                    if (item.DataContext is SVGViewModel && _adorners.ContainsKey(item))
                    {
                        var adorner = _adorners[item];
                        adornerLayer.Children.Remove(adorner);
                        _adorners.Remove(item);
                    }
                }
            }
        }
        public override void Start()
        {
            base.Start();
            AddDrawPathAdorner();
            _window = Editor.GetWindow();
            // Handlers are removed before being added so a repeated Start registers them once; the
            // tunnel route lets the window see the release before controls under the pointer
            // handle it.
            _window.RemoveHandler(InputElement.PointerReleasedEvent, new Action<object?, PointerReleasedEventArgs>(Window_PreviewMouseRightButtonUp));
            _window.AddHandler(InputElement.PointerReleasedEvent, new Action<object?, PointerReleasedEventArgs>(Window_PreviewMouseRightButtonUp), RoutingStrategies.Tunnel);

            _window.RemoveHandler(InputElement.KeyDownEvent, Editor_PreviewKeyDown);
            _window.AddHandler(InputElement.KeyDownEvent, Editor_PreviewKeyDown, RoutingStrategies.Tunnel);
        }

        private void Editor_PreviewKeyDown(object? sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Only a right-button release ends the tool, and Exit also commits the drawing through
        /// EndDraw.
        /// </summary>
        private void Window_PreviewMouseRightButtonUp(object? sender, PointerReleasedEventArgs e)
        {
            if (e.InitialPressMouseButton != MouseButton.Right)
            {
                return;
            }
            Exit();
        }
        /// <summary>
        /// Commits pending work in two steps: changed edit adorners first, then the drawn path.
        /// </summary>
        private void EndDraw()
        {
            var items = GetItemViews();
            foreach (var item in items)
            {
                if (_adorners.ContainsKey(item))
                {
                    var adorner = _adorners[item];
                    if (adorner.View.IsChanged)
                    {
                        var viewModel = item.DataContext as SVGViewModel;
                        // Bounds are read from the edited geometry before it is replaced: their
                        // offset is added to Left and Top and their size becomes Width and Height,
                        // e.g. bounds at left 5 move the element 5 units right.
                        var args = viewModel.PathGeometry.Bounds;
                        var pathData2 = new PathGeometryBuilder().GetSmallestPathGeometry(viewModel.PathGeometry);
                        viewModel.Left += args.Left;
                        viewModel.Top += args.Top;
                        viewModel.Width = args.Width;
                        viewModel.Height = args.Height;
                        viewModel.PathGeometry = pathData2;
                        viewModel.OnSave();
                        // Clearing the flag keeps a later EndDraw from saving the same edit again.
                        adorner.View.IsChanged = false;
                    item.InvalidateVisual();
                    }
                }
            }


            if (_drawPathAdorner != null)
            {
                var adornerLayer = GetAdornerLayer();
                if (adornerLayer != null)
                {
                    adornerLayer.Children.Remove(_drawPathAdorner);
                }
                // Only a path that its view model marks valid becomes an element; in either case
                // the adorner is removed and dropped.
                if (_drawPathAdorner.View.ViewModel.IsValid)
                {
                    // The new element is placed at the drawn path's bounds, with the text of its
                    // smallest geometry as Data.
                    var args = _drawPathAdorner.View.ViewModel.PathData.Bounds;
                    var path2 = new PathGeometryBuilder().GetSmallestPathGeometry(_drawPathAdorner.View.ViewModel.PathData);
                    var pathData2 = path2.ToString();
                    var element = new SVGElement()
                    {
                        Left = args.Left,
                        Top = args.Top,
                        Width = args.Width,
                        Height = args.Height,
                        Data = pathData2
                    };
                    element.IsCarvingPath = true;
                    // Without an AddCommand the drawn element is not added.
                    if (Editor.AddCommand != null)
                    {
                        Editor.AddCommand.Execute(element);
                    }
                }
                _drawPathAdorner = null;
            }
        }
        /// <summary>
        /// Commits before base.Exit, then removes every edit adorner and the window handlers.
        /// </summary>
        public override void Exit()
        {
            EndDraw();
            base.Exit();
            var adornerLayer = GetAdornerLayer();
            if (adornerLayer != null)
            {
                foreach (var adorner in _adorners.Values)
                {
                    adornerLayer.Children.Remove(adorner);
                }
            }
            _adorners.Clear();
            if (_window != null)
            {
                _window.RemoveHandler(InputElement.PointerReleasedEvent, new Action<object, PointerReleasedEventArgs>(Window_PreviewMouseRightButtonUp));
                _window.RemoveHandler(InputElement.KeyDownEvent, Editor_PreviewKeyDown);
            }
        }
    }
}
