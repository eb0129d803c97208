/*
 * Erases parts of SVG paths by deleting path points that lie within a radius of the pointer while
 * the left button is held without Ctrl. Start hooks the items panel; OnStart hooks each SVG item
 * container and makes every other item ignore hit testing, and OnExit reverses both. Moves over
 * the panel find the SVG items whose rectangles meet the eraser and feed them to the per-item move
 * handler. That handler trims the geometry and refits the element's position and size. Changed
 * view models collect in a set and are saved once when the button is released.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Edit.Adorners;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Document.Views.VectorElements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.Document.Views.ViewModels.Commands {
    public class EraserAction : EditAction {
        /// <summary>
        /// The circle shown on the adorner layer while erasing; it is null when hidden and is
        /// created on demand by the press and move handlers.
        /// </summary>
        private EraserAdorner _earserAdorner;
        /// <summary>
        /// Reset on each item move, so it reflects only the points removed in that move.
        /// </summary>
        private bool _isPathChanged;
        /// <summary>
        /// A set, so an item touched by many moves in one stroke is saved only once on release.
        /// </summary>
        private readonly HashSet<SVGViewModel> _changedItems = new HashSet<SVGViewModel>();
        /// <summary>
        /// 鼠标是否被按下
        /// </summary>
        private bool _isPressed;
        public EraserAction(DocumentEditor editor, double radius = 20) : base(editor) {
            Radius = radius;
        }

        public double Radius { get; private set; }
        /// <summary>
        /// Radius converted from screen units to panel units: a radius of 20 at scale 2 erases
        /// within 10 panel units, while the adorner itself is sized with Radius.
        /// </summary>
        public double ActualRadius { get { return Radius / Editor.ActualScale; } }

        public override void Start() {
            base.Start();
            if (Editor.ItemsPanel != null) {
                // Each hook is removed before it is added, so repeated Start calls do not attach
                // it twice.
                Editor.ItemsPanel.PointerMoved -= ItemsPanel_MouseMove;
                Editor.ItemsPanel.PointerMoved += ItemsPanel_MouseMove;
                Editor.ItemsPanel.PointerPressed -= ItemsPanel_MouseLeftButtonDown;
                Editor.ItemsPanel.PointerPressed += ItemsPanel_MouseLeftButtonDown;
                Editor.ItemsPanel.PointerReleased -= ItemsPanel_MouseLeftButtonUp;
                Editor.ItemsPanel.PointerReleased += ItemsPanel_MouseLeftButtonUp;
            }
        }

        protected override void OnStart(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems) {
            foreach (DocumentElementEditContainer item in items) {

                // Only SVG items take eraser input; every other item is taken out of hit testing
                // so presses and moves fall through to the panel.
                if (item.DataContext is SVGViewModel) {
                    item.PointerPressed -= Item_MouseLeftButtonDown;
                    item.PointerPressed += Item_MouseLeftButtonDown;
                    item.PointerMoved -= Item_MouseMove;
                    item.PointerMoved += Item_MouseMove;
                } else
                    item.IsHitTestVisible = false;
            }
            base.OnStart(items, mirrorItems);
        }
        protected override void OnExit(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems) {
            foreach (Control item in items) {

                // Hit testing is restored on every item, SVG or not, undoing OnStart.
                item.IsHitTestVisible = true;
                if (item.DataContext is SVGViewModel) {
                    item.PointerPressed -= Item_MouseLeftButtonDown;
                    item.PointerMoved -= Item_MouseMove;
                    // The release hook is added on each press in Item_MouseLeftButtonDown, so it
                    // is removed here as well.
                    item.PointerReleased -= Item_MouseLeftButtonUp;
                }
            }
            base.OnExit(items, mirrorItems);
        }

        private void ItemsPanel_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e) {
            HideEarserAdorner();
            _isPressed = false;
            SaveChangedItems();
        }

        /// <summary>
        /// Each changed view model saves and raises a change notification named after OnMouseUp;
        /// the set is then cleared so the next stroke starts empty.
        /// </summary>
        private void SaveChangedItems() {
            foreach (var svgViewModel in _changedItems) {
                svgViewModel.OnSave();
                svgViewModel.OnPropertyChanged(nameof(OnMouseUp));
            }
            _changedItems.Clear();
        }

        private void ItemsPanel_MouseLeftButtonDown(object sender, PointerPressedEventArgs e) {
            // With Ctrl held, a press does not start the eraser.
            if ((e.KeyModifiers & KeyModifiers.Control) != 0)
                return;
            Point point = e.GetPosition(Editor.ItemsPanel);
            _isPressed = true;
            ShowEarserAdorner(point);
        }
        private void ItemsPanel_MouseMove(object sender, PointerEventArgs e) {
            Control editor = sender as Control;
            bool isControlPressed = (e.KeyModifiers & KeyModifiers.Control) != 0;
            if (e.GetCurrentPoint(editor).Properties.IsLeftButtonPressed) {
                if (isControlPressed)
                    return;
                var point = e.GetPosition(Editor.ItemsPanel);
                ShowEarserAdorner(point);
                // The eraser square in panel coordinates: at point (100, 50) with ActualRadius 10
                // it spans (90, 40) to (110, 60).
                Rect earserRect = new Rect(point.X - ActualRadius, point.Y - ActualRadius, ActualRadius * 2, ActualRadius * 2);

                List<Control> items = new List<Control>();
                // Matches are gathered first and processed afterward; each item's rectangle comes
                // from its canvas position and its laid-out size.
                foreach (DocumentElementEditContainer item in GetItemViews()) {
                    if (item.DataContext is SVGViewModel) {
                        Rect rect = new Rect(Canvas.GetLeft(item), Canvas.GetTop(item), item.Bounds.Width, item.Bounds.Height);
                        if (rect.Intersects(earserRect)) {
                            items.Add(item);
                        }

                    }
                }
                foreach (Control item in items) {
                    // Forwards the same event to the per-item handler, so erasing reaches items
                    // even when the pointer is not over the item itself.
                    Item_MouseMove(item, e);
                }

            } else {
                // Moving with the button up hides the circle.
                HideEarserAdorner();
            }
        }

        private void ShowEarserAdorner(Point position) {
            // The adorner is created once and then only moved; with no adorner layer nothing is
            // shown and the next call tries again.
            if (_earserAdorner == null) {
                Panel adornerLayer = GetAdornerLayer();
                if (adornerLayer != null) {
                    _earserAdorner = new EraserAdorner(Editor.ItemsPanel);
                    _earserAdorner.EraserView.SetEraserSize(Radius);
                    _earserAdorner.EraserView.SetEraserPosition(position);
                    adornerLayer.Children.Add(_earserAdorner);
                }
            } else {
                _earserAdorner.EraserView.SetEraserPosition(position);
            }
        }

        private void HideEarserAdorner() {
            if (_earserAdorner != null) {
                Panel adornerLayer = GetAdornerLayer();
                // The field is cleared only after the removal, so the adorner is kept when no
                // layer is found.
                if (adornerLayer != null) {
                    adornerLayer.Children.Remove(_earserAdorner);
                    _earserAdorner = null;
                }
            }
        }

        private void Item_MouseLeftButtonDown(object sender, PointerPressedEventArgs e) {
            Control editor = sender as Control;
            if ((e.KeyModifiers & KeyModifiers.Control) != 0)
                return;
            // Capture sends later move and release events to this item until OnMouseUp releases
            // it.
            e.Pointer.Capture(editor);
            _isPressed = true;
            // The release hook is attached on each press and removed in OnMouseUp.
            editor.PointerReleased -= Item_MouseLeftButtonUp;
            editor.PointerReleased += Item_MouseLeftButtonUp;
            Point point = e.GetPosition(Editor.ItemsPanel);
            if (_earserAdorner == null) {
                Panel adornerLayer = GetAdornerLayer();
                if (adornerLayer != null) {
                    _earserAdorner = new EraserAdorner(Editor.ItemsPanel);
                    _earserAdorner.EraserView.SetEraserSize(Radius);
                    _earserAdorner.EraserView.SetEraserPosition(point);
                    adornerLayer.Children.Add(_earserAdorner);
                }
            } else {
                _earserAdorner.EraserView.SetEraserPosition(point);
            }
        }

        private void Item_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e) {
            OnMouseUp(sender as Control, e);
        }

        /// <summary>
        /// Ends a stroke: saves, detaches this item's release hook, releases capture and removes
        /// the circle. It runs on a release over the item, and from the move handler when the
        /// button is up or Ctrl is down.
        /// </summary>
        private void OnMouseUp(Control item, PointerEventArgs e) {
            _isPressed = false;
            // Models are saved only when points were actually removed.
            SaveChangedItems();
            item.PointerReleased -= Item_MouseLeftButtonUp;
            e.Pointer.Capture(null);
            if (_earserAdorner != null) {
                Panel adornerLayer = GetAdornerLayer();
                if (adornerLayer != null) {
                    adornerLayer.Children.Remove(_earserAdorner);
                    _earserAdorner = null;
                }
            }
        }
        private void Item_MouseMove(object sender, PointerEventArgs e) {
            Control item = sender as Control;
            var properties = e.GetCurrentPoint(item).Properties;
            // With Ctrl held, erasing is skipped; the check at the end then closes any stroke in
            // progress.
            if ((e.KeyModifiers & KeyModifiers.Control) == 0) {

                if (properties.IsLeftButtonPressed == true) {
                    Control editor = sender as Control;
                    _isPressed = true;
                    if (_earserAdorner != null) {
                        Point point = e.GetPosition(Editor.ItemsPanel);
                        _earserAdorner.EraserView.SetEraserPosition(point);
                    } else {
                        Panel adornerLayer = GetAdornerLayer();
                        if (adornerLayer != null) {
                            _earserAdorner = new EraserAdorner(Editor.ItemsPanel);
                            _earserAdorner.EraserView.SetEraserSize(Radius);
                            _earserAdorner.EraserView.SetEraserPosition(e.GetPosition(Editor.ItemsPanel));
                            adornerLayer.Children.Add(_earserAdorner);
                        }
                    }
                    // Pointer position in the item's own coordinates, the space the scaled path
                    // points are compared in.
                    Point earsorPoint = e.GetPosition(editor);
                    SVGViewModel svgViewModel = editor.DataContext as SVGViewModel;
                    PathGeometry pathGeometry = svgViewModel.PathGeometry;
                    Rect oldBounds = pathGeometry.Bounds;
                    // Maps path coordinates to element size: with path width 200 and element width
                    // 100, scaleX is 2, so a path x of 50 sits at 25. A horizontal or vertical
                    // straight path has no extent on one axis and is not stretched, so that scale
                    // is 1.
                    double scaleX = oldBounds.Width > 0 ? oldBounds.Width / editor.Width : 1;
                    double scaleY = oldBounds.Height > 0 ? oldBounds.Height / editor.Height : 1;
                    _isPathChanged = false;
                    // ToList takes snapshots of the figures and segments, so removing from them
                    // inside the loops does not break enumeration.
                    foreach (var figureTemp in pathGeometry.Figures.ToList()) {
                        foreach (var segment in figureTemp.Segments.ToList()) {
                            var segmentPoint = GetPoint(segment);
                            segmentPoint = new Point(segmentPoint.X / scaleX, segmentPoint.Y / scaleY);
                            var distance = segmentPoint - earsorPoint;
                            // A segment whose end point lies within ActualRadius of the pointer is
                            // dropped; only end points are tested, not the curve between them.
                            if (((Vector)distance).Length < ActualRadius) {
                                figureTemp.Segments.Remove(segment);
                                _isPathChanged = true;
                            }
                        }
                        //第一个点
                        {
                            var figurePoint = new Point(figureTemp.StartPoint.X / scaleX, figureTemp.StartPoint.Y / scaleY);
                            var distance = figurePoint - earsorPoint;
                            // When the start point is hit, a figure with more than two segments
                            // moves its start to the first segment's end and drops that segment; a
                            // shorter figure is removed whole.
                            if (((Vector)distance).Length < ActualRadius) {
                                //碰到了第一个点
                                if (figureTemp.Segments.Count > 2) {
                                    var firstSegment = figureTemp.Segments.First();
                                    figureTemp.StartPoint = GetPoint(firstSegment);
                                    figureTemp.Segments.Remove(firstSegment);
                                    _isPathChanged = true;
                                } else {
                                    pathGeometry.Figures.Remove(figureTemp);
                                    _isPathChanged = true;
                                }
                            }
                            //如果figure里的segments已经只有StrokeOnlyMover的最后两个点，引起figure isClosed为true，应该先删除figure
                            //这时候按updateItems消除包围盒上存在黑框无法消除
                            if (figureTemp.Segments.Count < 2) {
                                pathGeometry.Figures.Remove(figureTemp);
                                _isPathChanged = true;
                            }
                        }
                    }
                    // If the bounds are unchanged, the element only gets a notification; otherwise
                    // the geometry is shrunk to fit and the element is moved and resized to match.
                    if (_isPathChanged) {
                        _changedItems.Add(svgViewModel);
                        var newBounds = pathGeometry.Bounds;
                        if (newBounds != oldBounds) {
                            PathGeometryBuilder builder = new PathGeometryBuilder();
                            var smallestPathGeometry = builder.GetSmallestPathGeometry(pathGeometry);
                            Rect smallestBounds = smallestPathGeometry.Bounds;
                            // The new bounds' top-left, in path units, becomes an element offset:
                            // with scaleX 2 and a left edge at 40, Left grows by 20.
                            var deltaPositionX = newBounds.Left / scaleX;
                            var deltaPositionY = newBounds.Top / scaleY;
                            // The size comes from the smallest geometry, converted back with the
                            // same scale: a path 120 wide at scaleX 2 makes the element 60 wide.
                            var newPathWidth = smallestBounds.Width / scaleX;
                            var newPathHeight = smallestBounds.Height / scaleY;
                            svgViewModel.Width = newPathWidth;
                            svgViewModel.Height = newPathHeight;
                            svgViewModel.Left += deltaPositionX;
                            svgViewModel.Top += deltaPositionY;

                            svgViewModel.PathGeometry = smallestPathGeometry;
                            // The change notification carries this method's name as the property
                            // name.
                            svgViewModel.OnPropertyChanged(nameof(Item_MouseMove));
                        } else
                            svgViewModel.OnPropertyChanged(nameof(Item_MouseMove));
                    }
                }
            }
            // A stroke still marked as pressed ends once the left button is up or Ctrl is down.
            if (_isPressed == true && (properties.IsLeftButtonPressed == false || (e.KeyModifiers & KeyModifiers.Control) != 0)) {
                OnMouseUp(sender as Control, e);
            }
        }

        /// <summary>
        /// Returns a segment's end point, which is Point3 for a cubic Bezier and Point for a line
        /// or arc; any other segment type throws NotSupportedException.
        /// </summary>
        private Point GetPoint(PathSegment segment) {
            if (segment is LineSegment) {
                return (segment as LineSegment).Point;
            } else if (segment is BezierSegment) {
                return (segment as BezierSegment).Point3;
            } else if (segment is ArcSegment) {
                return (segment as ArcSegment).Point;
            } else {
                throw new NotSupportedException();
            }
        }


        public override void Exit() {
            // The panel hooks are removed here; base.Exit then calls OnExit to restore the items.
            Editor.ItemsPanel.PointerMoved -= ItemsPanel_MouseMove;
            Editor.ItemsPanel.PointerPressed -= ItemsPanel_MouseLeftButtonDown;
            Editor.ItemsPanel.PointerReleased -= ItemsPanel_MouseLeftButtonUp;

            base.Exit();
        }
    }
}
