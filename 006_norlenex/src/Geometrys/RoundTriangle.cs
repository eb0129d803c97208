/*
 * Builds the outline of a triangle whose corners are rounded by a given radius. Setting
 * CornerRadius to a new value recomputes six corner points, two per vertex, from the inherited
 * incircle. GetGeometry then draws a plain triangle at radius 0, the incircle itself once the
 * radius reaches the incircle radius, and otherwise three arcs joined by straight edges. The base
 * constructor sets the vertices before CornerRadius is assigned, so the incircle is ready when the
 * points are computed.
 */
using Avalonia;
using Avalonia.Media;

namespace Geometrys
{
    /// <summary>
    /// 圆弧三角形，只有部分三角形有
    /// </summary>
    public class RoundTriangle : Triangle
    {
        /// <summary>
        /// 圆角半径
        /// </summary>
        private double _radius = 0;

        public RoundTriangle(Point pointA, Point pointB, Point pointC,double cornerRadius = 0)
            : base(pointA, pointB, pointC)
        {
            this.CornerRadius = cornerRadius;
        }

        /// <summary>
        /// 圆弧半径
        /// </summary>
        public double CornerRadius
        {
            get
            {
                return _radius;
            }
            set
            {
                // Only a changed value triggers the recomputation. The initial 0 matches the
                // field, so a radius of 0 leaves every corner point at (0,0), which GetGeometry
                // does not read in that case.
                if (_radius != value)
                {
                    _radius = value;
                    OnRadiusChanged();
                }
            }
        }

        private void OnRadiusChanged()
        {
            Circle cInner = InnerCircle;
            Line AB = new Line(PointA, PointB);
            Line AC = new Line(PointA, PointC);
            Line BC = new Line(PointB, PointC);
            //三个垂足点
            Point pp1 = AB.GetFootPoint(cInner.CenterPoint);
            Point pp2 = AC.GetFootPoint(cInner.CenterPoint);
            Point pp3 = BC.GetFootPoint(cInner.CenterPoint);

            // At or above the incircle radius, both points of each side collapse onto that side's
            // touch point.
            if (CornerRadius >= cInner.Radius)
            {
                //变成了圆
                RoundPointAB = pp1;
                RoundPointBA = pp1;
                RoundPointAC = pp2;
                RoundPointCA = pp2;
                RoundPointBC = pp3;
                RoundPointCB = pp3;
            }
            else
            {
                //从垂足点往顶点去，这样可以保证圆弧不超过边长
                this.RoundPointAB = this.PointA + (pp1 - this.PointA) * (CornerRadius / cInner.Radius);
                this.RoundPointAC = this.PointA + (pp2 - this.PointA) * (CornerRadius / cInner.Radius);
                this.RoundPointBA = this.PointB + (pp1 - this.PointB) * (CornerRadius / cInner.Radius);
                this.RoundPointBC = this.PointB + (pp3 - this.PointB) * (CornerRadius / cInner.Radius);
                this.RoundPointCA = this.PointC + (pp2 - this.PointC) * (CornerRadius / cInner.Radius);
                this.RoundPointCB = this.PointC + (pp3 - this.PointC) * (CornerRadius / cInner.Radius);
            }
        }

        /// <summary>
        /// A边离圆弧点
        /// </summary>
        public Point RoundPointAB { get; private set; }

        /// <summary>
        /// A边离圆弧点
        /// </summary>
        public Point RoundPointAC { get; private set; }

        /// <summary>
        /// B边离圆弧点
        /// </summary>
        public Point RoundPointBA { get; private set; }

        /// <summary>
        /// B边离圆弧点
        /// </summary>
        public Point RoundPointBC { get; private set; }

        /// <summary>
        /// C边离圆弧点
        /// </summary>
        public Point RoundPointCA { get; private set; }

        /// <summary>
        /// C边离圆弧点
        /// </summary>
        public Point RoundPointCB { get; private set; }

        /// <summary>
        /// 根据一个内切圆半径画出带圆角的三角形
        /// </summary>
        public Geometry GetGeometry()
        {
            // This is an exact comparison: any nonzero radius, however small, takes the rounded
            // branch.
            if (CornerRadius == 0)
            {
                //三角形
                PathGeometry pathGeometry = new PathGeometry();
                {
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.IsClosed = true;
                    pathFigure.StartPoint = PointA;
                    pathFigure.Segments.Add(new LineSegment() { Point = PointB, });
                    pathFigure.Segments.Add(new LineSegment() { Point = PointC, });
                    pathGeometry.Figures.Add(pathFigure);
                    return pathGeometry;
                }
            }
            else if (CornerRadius >= this.InnerCircle.Radius)
            {
                //圆角半径大于等于三角形内切圆的半径，变成了圆形
                Point centerPoint = InnerCircle.CenterPoint;
                // Uses the incircle's bounding square, twice its radius wide and high, centered on
                // the incenter.
                return new EllipseGeometry(new Rect(centerPoint.X - InnerCircle.Radius, centerPoint.Y - InnerCircle.Radius, InnerCircle.Radius * 2, InnerCircle.Radius * 2));
            }
            else
            {
                PathGeometry pathGeometry = new PathGeometry();
                {
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.IsClosed = true;
                    // The figure runs from AB, arcs round A to AC, lines to CA, arcs round C to
                    // CB, lines to BC and arcs round B to BA; IsClosed adds the last edge back to
                    // AB. Each arc's sweep comes from GetSweepDirection with its own vertex first
                    // and the other two after it.
                    pathFigure.StartPoint = RoundPointAB;
                    pathFigure.Segments.Add(new ArcSegment()
                    {
                        Point = RoundPointAC,
                        Size = new Size(CornerRadius, CornerRadius),
                        IsLargeArc = false,
                        SweepDirection = GeometryUtil.GetSweepDirection(PointA, PointB, PointC),
                    });
                    pathFigure.Segments.Add(new LineSegment() { Point = RoundPointCA, });
                    pathFigure.Segments.Add(new ArcSegment()
                    {
                        Point = RoundPointCB,
                        Size = new Size(CornerRadius, CornerRadius),
                        IsLargeArc = false,
                        SweepDirection = GeometryUtil.GetSweepDirection(PointC, PointA, PointB),
                    });
                    pathFigure.Segments.Add(new LineSegment() { Point = RoundPointBC, });
                    pathFigure.Segments.Add(new ArcSegment()
                    {
                        Point = RoundPointBA,
                        Size = new Size(CornerRadius, CornerRadius),
                        IsLargeArc = false,
                        SweepDirection = GeometryUtil.GetSweepDirection(PointB, PointC, PointA),
                    });
                    pathGeometry.Figures.Add(pathFigure);
                }
                return pathGeometry;
            }
        }
    }
}
