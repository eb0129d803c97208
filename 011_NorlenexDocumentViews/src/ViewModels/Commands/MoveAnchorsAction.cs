/*
 * Lets the user push path anchors with a circular cursor: while the left button is held over a
 * path element, anchors inside the circle move a small step in the drag direction, and when no
 * anchor is near, a new point is inserted on the closest edge. Start hooks the items panel so the
 * cursor circle follows the pointer, while OnStart hooks only SVG path items and turns off hit
 * testing on the rest. A press on a path captures the pointer and records its position. Each move
 * reshapes the geometry and refits the element's bounds. The release saves the path view model
 * once a change has been made.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Elements;
using Geometrys;
using Norlenex.Document.Views.VectorElements;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Documents.Views.Edit.Adorners;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.Document.Views.ViewModels.Commands
{
    /// <summary>
    /// 移动路径节点
    /// </summary>
    public class MoveAnchorsAction : EditAction
    {
        /// <summary>
        /// Cursor circle in the adorner layer; null while hidden, so each show creates and adds a
        /// new one and each hide removes it.
        /// </summary>
        private MoveAnchorsAdorner? _moveAnchorsAdorner;
        /// <summary>
        /// Set by presses and by moves that push anchors; a pointer move without the left button
        /// while it is set is handled as a release.
        /// </summary>
        private bool _isPressed;
        /// <summary>
        /// Set when an anchor is moved; checked on release to decide whether the path view model is
        /// saved and notified.
        /// </summary>
        private bool _isPathChanged;
        /// <summary>
        /// Panel position of the press, cleared on release. Moves do not overwrite it once a
        /// direction exists, so each step's direction runs from the press point to the current
        /// pointer.
        /// </summary>
        private Point? _lastMousePosition;
        private const double AddNewPointFlag = 2;
        public MoveAnchorsAction(DocumentEditor editor, double radius = 10)
            : base(editor)
        {
            Radius = radius;
        }
        /// <summary>
        /// 半径
        /// </summary>
        public double Radius { get; private set; }
        /// <summary>
        /// Radius divided by the editor scale, e.g. Radius 10 at ActualScale 2 gives 5; it sizes
        /// the cursor circle and is the hit distance for anchors.
        /// </summary>
        public double ActualRadius => Radius / Editor.ActualScale;

        /// <summary>
        /// Subscribes the panel pointer handlers that show and move the cursor circle; each is
        /// removed first so a repeated Start leaves a single subscription.
        /// </summary>
        public override void Start()
        {
            base.Start();
            Editor.ItemsPanel.PointerMoved -= ItemsPanel_MouseMove;
            Editor.ItemsPanel.PointerMoved += ItemsPanel_MouseMove;
            Editor.ItemsPanel.PointerPressed -= ItemsPanel_MouseLeftButtonDown;
            Editor.ItemsPanel.PointerPressed += ItemsPanel_MouseLeftButtonDown;
            Editor.ItemsPanel.PointerReleased -= ItemsPanel_MouseLeftButtonUp;
            Editor.ItemsPanel.PointerReleased += ItemsPanel_MouseLeftButtonUp;
        }

        /// <summary>
        /// Path items get press and move handlers, and their release handler is added per press;
        /// other items have hit testing turned off so they do not take the pointer input.
        /// </summary>
        protected override void OnStart(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
        {
            foreach (var item in items)
            {
                if (item.DataContext is SVGViewModel)
                {
                    item.PointerPressed -= Item_MouseLeftButtonDown;
                    item.PointerPressed += Item_MouseLeftButtonDown;
                    item.PointerMoved -= Item_MouseMove;
                    item.PointerMoved += Item_MouseMove;
                }
                else
                {
                    item.IsHitTestVisible = false;
                }
            }
            base.OnStart(items, mirrorItems);
        }
        /// <summary>
        /// Turns hit testing back on for every item, including ones OnStart left on, and removes
        /// the path handlers, including a release handler left by an unfinished press.
        /// </summary>
        protected override void OnExit(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
        {
            foreach (var item in items)
            {
                item.IsHitTestVisible = true;
                if (item.DataContext is SVGViewModel)
                {
                    item.PointerPressed -= Item_MouseLeftButtonDown;
                    item.PointerMoved -= Item_MouseMove;
                    item.PointerReleased -= Item_MouseLeftButtonUp;
                }
            }
            base.OnExit(items, mirrorItems);
        }
        private void ItemsPanel_MouseLeftButtonUp(object? sender, PointerReleasedEventArgs e)
        {
            HideMoveAnchorsAdorner();
            _isPressed = false;
        }

        private void ItemsPanel_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
        {
            var leftButtonDownPosition = e.GetPosition(Editor.ItemsPanel);
            ShowMoveAnchorsAdorner(leftButtonDownPosition);
            _isPressed = true;
        }

        /// <summary>
        /// The circle follows the pointer only while the left button is down; any move without it
        /// removes the circle.
        /// </summary>
        private void ItemsPanel_MouseMove(object? sender, PointerEventArgs e)
        {
            if (e.Properties.IsLeftButtonPressed)
            {
                var position = e.GetPosition(Editor.ItemsPanel);
                ShowMoveAnchorsAdorner(position);
            }
            else
            {
                HideMoveAnchorsAdorner();
            }
        }

        /// <summary>
        /// Creates the circle on first show, sized from ActualRadius at that moment; later calls
        /// only move it. With no adorner layer nothing is shown.
        /// </summary>
        private void ShowMoveAnchorsAdorner(Point position)
        {
            if (_moveAnchorsAdorner == null)
            {
                var adornerLayer = GetAdornerLayer();
                if (adornerLayer != null)
                {
                    _moveAnchorsAdorner = new MoveAnchorsAdorner(Editor.ItemsPanel);
                    _moveAnchorsAdorner.View.SetEllipseViewSize(ActualRadius);
                    _moveAnchorsAdorner.View.SetEllipseViewPosition(position);
                    adornerLayer.Children.Add(_moveAnchorsAdorner);
                }
            }
            else
            {
                _moveAnchorsAdorner.View.SetEllipseViewPosition(position);
            }
        }
        /// <summary>
        /// Removes and forgets the circle; if no adorner layer is found, the field stays set.
        /// </summary>
        private void HideMoveAnchorsAdorner()
        {
            if (_moveAnchorsAdorner != null)
            {
                var adornerLayer = GetAdornerLayer();
                if (adornerLayer != null)
                {
                    adornerLayer.Children.Remove(_moveAnchorsAdorner);
                    _moveAnchorsAdorner = null;
                }
            }
        }
        /// <summary>
        /// Capturing the pointer on the path item keeps its moves and release arriving there when
        /// the drag leaves the item; the release handler is added per press, removed first to avoid
        /// a duplicate.
        /// </summary>
        private void Item_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
        {
            var item = sender as Control;
            e.Pointer.Capture(item);
            _isPressed = true;
            item.PointerReleased -= Item_MouseLeftButtonUp;
            item.PointerReleased += Item_MouseLeftButtonUp;
            var leftButtonDownPosition = e.GetPosition(Editor.ItemsPanel);
            _lastMousePosition = leftButtonDownPosition;
            if (_moveAnchorsAdorner == null)
            {
                var adornerLayer = GetAdornerLayer();
                if (adornerLayer != null)
                {
                    _moveAnchorsAdorner = new MoveAnchorsAdorner(Editor.ItemsPanel);
                    _moveAnchorsAdorner.View.SetEllipseViewSize(ActualRadius);
                    _moveAnchorsAdorner.View.SetEllipseViewPosition(leftButtonDownPosition);
                    adornerLayer.Children.Add(_moveAnchorsAdorner);
                }
            }
            else
            {
                _moveAnchorsAdorner.View.SetEllipseViewPosition(leftButtonDownPosition);
            }
        }

        private void Item_MouseLeftButtonUp(object? sender, PointerReleasedEventArgs e)
        {
            OnMouseUp(sender as Control, e);
        }

        /// <summary>
        /// Ends a drag: clears the press state, saves and notifies the view model if a change was
        /// made, releases capture, unhooks the per-press release handler and removes the circle.
        /// </summary>
        private void OnMouseUp(Control? item, PointerEventArgs e)
        {
            _lastMousePosition = null;
            _isPressed = false;
            if (_isPathChanged)
            {
                var pathViewModel = item.DataContext as SVGViewModel;
                pathViewModel.OnSave();
                pathViewModel.OnPropertyChanged();
            }
            e.Pointer.Capture(null);
            item.PointerReleased -= Item_MouseLeftButtonUp;
            if (_moveAnchorsAdorner != null)
            {
                var adornerLayer = GetAdornerLayer();
                if (adornerLayer != null)
                {
                    adornerLayer.Children.Remove(_moveAnchorsAdorner);
                    _moveAnchorsAdorner = null;
                }
            }
        }

        /// <summary>
        /// Returns the anchors to move for a pointer position given relative to the item. Segment
        /// ends and figure start points closer than ActualRadius are picked: with ActualRadius 10,
        /// an anchor 8 away is picked and one 15 away is not.
        /// </summary>
        private List<Anchor> GetSelectedAnchors(Point position, Control view)
        {
            var viewModel = view.DataContext as SVGViewModel;
            var pathData = viewModel!.PathGeometry;
            var oldBounds = pathData.Bounds;
            // Rates map geometry units to view units. Example: bounds width 200 over view width
            // 100 gives 2, so an anchor at x 50 is compared at x 25. A horizontal or vertical
            // straight path has no extent on one axis and is not stretched, so that rate is 1.
            var widthRate = oldBounds.Width > 0 ? oldBounds.Width / view.Width : 1;
            var heightRate = oldBounds.Height > 0 ? oldBounds.Height / view.Height : 1;
            var list = new List<Anchor>();
            // Set for any anchor within twice the radius; it blocks inserting an edge point, so no
            // point is added while the pointer is that close to an existing anchor.
            bool isIn = false;
            foreach (var figure in pathData.Figures!)
            {
                foreach (var segment in figure.Segments!)
                {
                    var anchorPosition = GetPoint(segment);
                    var x = anchorPosition.X / widthRate;
                    var y = anchorPosition.Y / heightRate;
                    anchorPosition = new Point(x, y);
                    var length = ((Vector)(anchorPosition - position)).Length;
                    if (length < ActualRadius)
                    {
                        list.Add(AnchorFactory.GetAnchorPoint(segment));
                        isIn = true;
                    }
                    else if (length < ActualRadius * 2)
                    {
                        isIn = true;
                    }
                }
                // The figure start point is not a segment end, so it is tested separately and
                // wrapped as a StartAnchor.
                var startLength = ((Vector)(new Point(figure.StartPoint.X / widthRate, figure.StartPoint.Y / heightRate) - position)).Length;
                if (startLength < ActualRadius)
                {
                    list.Add(new StartAnchor(figure));
                    isIn = true;
                }
                else if (startLength < ActualRadius * 2)
                {
                    isIn = true;
                }
            }
            //添加线上的点
            if (list.Count == 0 && !isIn)
            {
                // Back to geometry units: with rates 2 and 1, pointer (25, 40) becomes (50, 40)
                // and the circle's radii become 2R and R, an ellipse.
                var position2 = new Point(position.X * widthRate, position.Y * heightRate);
                var circle = new EllipseGeometry()
                {
                    Center = position2,
                    RadiusX = ActualRadius * widthRate,
                    RadiusY = ActualRadius * heightRate
                };
                // The circle's bounding box is tested against each segment's bounds before the
                // foot-point tests.
                var circleBounds = circle.Bounds;
                foreach (var figure in pathData.Figures!)
                {
                    var lastPosition = figure.StartPoint;
                    // Iterates a copy because a new segment may be inserted into figure.Segments
                    // during the loop.
                    foreach (var segment in figure.Segments!.ToList())
                    {
                        // A one-segment path from the previous anchor lets each segment be tested
                        // on its own; closed, its stroke also runs along a curve's chord.
                        var path2 = new PathGeometry();
                        var figure2 = new PathFigure { IsClosed = true };
                        figure2.StartPoint = lastPosition;
                        path2.Figures!.Add(figure2);
                        figure2.Segments!.Add(segment);
                        var anchorPosition = GetPoint(segment);
                        if (path2.Bounds.Intersects(circleBounds))
                        {
                            // The foot point lies on the straight chord between the two anchors,
                            // even when the segment is a curve. A straight segment has no fill
                            // area, so the foot is tested on the stroke, and within the circle.
                            var footPoint = new Line(lastPosition, anchorPosition).GetFootPoint(position2);
                            if (circle.FillContains(footPoint) && path2.StrokeContains(new Pen(Brushes.Black, 0.01), footPoint))
                            {
                                // Inserted before the hit segment, the new line point lies between
                                // the previous anchor and that segment's end, and the hit segment
                                // keeps its own end point.
                                var index = figure.Segments!.IndexOf(segment);
                                var segment2 = new LineSegment()
                                {
                                    Point = footPoint
                                };
                                figure.Segments!.Insert(index, segment2);
                                list.Add(AnchorFactory.GetAnchorPoint(segment2));
                            }
                        }
                        lastPosition = anchorPosition;
                    }
                    // A closed figure also has an edge from the last anchor back to the start
                    // point; a hit there appends a line segment at the end of the figure.
                    if (figure.IsClosed)
                    {
                        var footPoint = new Line(lastPosition, figure.StartPoint).GetFootPoint(position2);
                        var path = new PathGeometry();
                        var figure2 = new PathFigure();
                        figure2.StartPoint = lastPosition;
                        path.Figures!.Add(figure2);
                        var segment2 = new LineSegment()
                        {
                            Point = figure.StartPoint
                        };
                        figure2.Segments!.Add(segment2);
                        if (circle.FillContains(footPoint) && path.StrokeContains(new Pen(Brushes.Black, 0.01), footPoint))
                        {
                            var lineSegment = new LineSegment()
                            {
                                Point = footPoint
                            };
                            figure.Segments!.Add(lineSegment);
                            list.Add(AnchorFactory.GetAnchorPoint(lineSegment));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Each left-button move pushes the picked anchors a fixed step along the direction from
        /// the press point to the pointer, then refits the element if the geometry's bounds
        /// changed.
        /// </summary>
        private void Item_MouseMove(object? sender, PointerEventArgs e)
        {
            if (e.Properties.IsLeftButtonPressed)
            {
                var position = e.GetPosition(Editor.ItemsPanel);
                // With no stored position, or the pointer back on it, there is no direction (a
                // zero vector does not normalize), so the move only records it.
                if (!_lastMousePosition.HasValue || position == _lastMousePosition)
                {
                    _lastMousePosition = position;
                    return;
                }

                // Marks the drag as pressed so a later move without the button ends it here.
                _isPressed = true;
                var item = sender as Control;
                if (_moveAnchorsAdorner != null)
                {
                    _moveAnchorsAdorner.View.SetEllipseViewPosition(position);
                }
                else
                {
                    var adornerLayer = GetAdornerLayer();
                    if (adornerLayer != null)
                    {
                        _moveAnchorsAdorner = new MoveAnchorsAdorner(Editor.ItemsPanel);
                        _moveAnchorsAdorner.View.SetEllipseViewSize(ActualRadius);
                        _moveAnchorsAdorner.View.SetEllipseViewPosition(position);
                        adornerLayer.Children.Add(_moveAnchorsAdorner);
                    }
                }
                // Anchors are picked with the pointer relative to the item, while the direction
                // below uses panel coordinates.
                var anchors = GetSelectedAnchors(e.GetPosition(item), item);
                var vector = (Vector)(position - _lastMousePosition.Value);
                // Normalized, so only the direction counts and the step does not grow with the
                // distance the pointer travelled.
                vector = vector.Normalize();
                var pathViewModel = item.DataContext as SVGViewModel;
                var pathData = pathViewModel.PathGeometry;
                var oldBounds = pathData.Bounds;

                var widthRate = oldBounds.Width > 0 ? oldBounds.Width / item.Width : 1;
                var heightRate = oldBounds.Height > 0 ? oldBounds.Height / item.Height : 1;

                var left = Canvas.GetLeft(item);
                var top = Canvas.GetTop(item);

                foreach (var anchor in anchors)
                {
                    var anchorPosition = anchor.GetPoint();
                    var x = left + anchorPosition.X / widthRate;
                    var y = top + anchorPosition.Y / heightRate;
                    anchorPosition = new Point(x, y);
                    // 移动距离
                    var moveVector = vector * ActualRadius * 0.2 + anchorPosition - anchorPosition;
                    var vx = moveVector.X * widthRate;
                    var vy = moveVector.Y * heightRate;
                    anchor.Move(vx, vy);
                    _isPathChanged = true;

                }
                // Refits only when the bounds changed: the rebuilt geometry's size in view units
                // becomes Width and Height, and the moved bounds' offset is added to Left and Top.
                // For example, at rate 1, bounds moving from left 0 to left -3 shift Left by -3.
                if (_isPathChanged)
                {
                    var newBounds = pathData.Bounds;
                    if (newBounds != oldBounds)
                    {
                        var newPath = new PathGeometryBuilder().ToSmallestPathGeometry(pathData);
                        var bounds = newPath.Bounds;
                        var x = newBounds.Left / widthRate;
                        var y = newBounds.Top / heightRate;
                        var w = bounds.Width / widthRate;
                        var h = bounds.Height / heightRate;
                        pathViewModel.Width = w;
                        pathViewModel.Height = h;
                        pathViewModel.Left += x;
                        pathViewModel.Top += y;
                        pathViewModel.PathGeometry = newPath;
                    }
                }
            }
            else if (_isPressed)
            {
                // A move with the left button up while the drag is still marked pressed ends it
                // the way a release would.
                OnMouseUp(sender as Control, e);
            }
        }

        /// <summary>
        /// Returns the segment's end point, which for a cubic Bézier is Point3. Any other segment
        /// type throws NotImplementedException.
        /// </summary>
        private Point GetPoint(PathSegment segment)
        {
            if (segment is LineSegment) { return (segment as LineSegment).Point; }
            if (segment is BezierSegment) { return (segment as BezierSegment).Point3; }
            if (segment is ArcSegment) { return (segment as ArcSegment).Point; }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unhooks the panel handlers before the base exit runs.
        /// </summary>
        public override void Exit()
        {
            Editor.ItemsPanel.PointerMoved -= ItemsPanel_MouseMove;
            Editor.ItemsPanel.PointerPressed -= ItemsPanel_MouseLeftButtonDown;
            Editor.ItemsPanel.PointerReleased -= ItemsPanel_MouseLeftButtonUp;
            base.Exit();
        }
    }
}
