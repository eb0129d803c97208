/*
 * Draws one editable segment between two anchor view models as a PathGeometry whose coordinates
 * are local to a box placed at Left and Top. The constructor stores the anchors, subscribes to
 * their property changes and then calls Initialize. Initialize sizes the box from the two points,
 * builds a figure starting at the local start point, asks GetSegment for the segment to the end
 * point and gets an Anchor for that segment from AnchorFactory. When either anchor's Point
 * changes, UpdatePath moves the figure start and the segment end through that Anchor, keeping the
 * Left and Top set at construction.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Document.Views.VectorElements;
using norlenex.util;


namespace Norlenex.Document.Views.ViewModels
{
    public class EditLineViewModel : ObservableObject
    {
        protected PathFigure _pathFigure;
        protected PathSegment _pathSegment;
        /// <summary>
        /// Handle that AnchorFactory returns for _pathSegment; UpdatePath moves the segment end
        /// only through it.
        /// </summary>
        protected Anchor _anchor;
        private double _left;
        private double _top;
        private double _width;
        private double _height;

        /// <summary>
        /// StartPoint and EndPoint must be assigned before Initialize, which reads both points, and
        /// UpdatePath depends on the figure and anchor that Initialize creates.
        /// </summary>
        public EditLineViewModel(AnchorViewModel startPoint, AnchorViewModel endPoint, PathFigure ownerPathFigure)
        {
            OwnerPathFigure = ownerPathFigure;
            StartPoint = startPoint;
            EndPoint = endPoint;
            StartPoint.PropertyChanged += Point_PropertyChanged;
            EndPoint.PropertyChanged += Point_PropertyChanged;
            Initialize();
        }

        public PathFigure OwnerPathFigure { get; protected set; }

        private void Point_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a change of Point redraws; other anchor properties are ignored.
            if (e.PropertyName == nameof(AnchorViewModel.Point))
            {
                UpdatePath();
            }
        }

        public double Left
        {
            get => _left;
            set
            {
                if (_left != value)
                {
                    _left = value;
                    OnPropertyChanged(nameof(Left));
                }
            }
        }

        public double Top
        {
            get => _top;
            set
            {
                if (_top != value)
                {
                    _top = value;
                    OnPropertyChanged(nameof(Top));
                }
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged(nameof(Height));
                }
            }
        }

        protected virtual void Initialize()
        {
            // Example: start (10,20) and end (50,80) give Left 10, Top 20, Width 40 and Height 60,
            // so the figure starts at (0,0) and the segment ends at (40,60).
            Rect bound = new Rect(StartPoint.Point, EndPoint.Point);
            Left = bound.Left;
            Top = bound.Top;
            Width = bound.Width;
            Height = bound.Height;

            PathGeometry pathGeo = new PathGeometry();
            _pathFigure = new PathFigure();
            pathGeo.Figures.Add(_pathFigure);
            _pathFigure.StartPoint = new Point(StartPoint.Point.X - Left, StartPoint.Point.Y - Top);

            _pathSegment = GetSegment();
            _anchor = AnchorFactory.GetAnchorPoint(_pathSegment);

            _pathFigure.Segments.Add(_pathSegment);

            PathData = pathGeo;
        }

        protected virtual void UpdatePath()
        {
            // Left and Top are not recomputed here, so both points stay offset by the box captured
            // in Initialize even when they move outside it.
            _pathFigure.StartPoint = new Point(StartPoint.Point.X - Left, StartPoint.Point.Y - Top);
            Point p = new Point(EndPoint.Point.X - Left, EndPoint.Point.Y - Top);
            _anchor.SetPoint(p);
        }

        public PathGeometry PathData { get; set; }

        public AnchorViewModel StartPoint { get; protected set; }

        public AnchorViewModel EndPoint { get; protected set; }

        /// <summary>
        /// When the end anchor's source is a PathFigure, a plain line is built; otherwise that
        /// source segment is cloned so its segment type carries over. A cloned LineSegment gets the
        /// local end point, a BezierSegment has each of its own three points shifted by Left and
        /// Top, and any other type is returned as cloned.
        /// </summary>
        protected virtual PathSegment GetSegment()
        {
            Point p;
            p = new Point(EndPoint.Point.X - Left, EndPoint.Point.Y - Top);
            if (EndPoint.Anchor.Source is PathFigure)
            {
                return new LineSegment()
                {
                    Point = p,
                };
            }
            else
            {
                PathSegment seg = (EndPoint.Anchor.Source as PathSegment)!.Clone();
                if (seg is LineSegment)
                {
                    (seg as LineSegment)!.Point = p;
                }
                else if (seg is BezierSegment)
                {
                    BezierSegment bez = seg as BezierSegment;
                    bez.Point1 = new Point(bez.Point1.X - Left, bez.Point1.Y - Top);
                    bez.Point2 = new Point(bez.Point2.X - Left, bez.Point2.Y - Top);
                    bez.Point3 = new Point(bez.Point3.X - Left, bez.Point3.Y - Top);
                }
                return seg;
            }
        }
    }
}
