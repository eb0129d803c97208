/*
 * Produces a scaled copy of a path geometry by rebuilding every figure and multiplying each
 * coordinate of the known segment types by separate X and Y factors. Scale walks the figures,
 * ScaleFigure copies each figure's start point and flags, and ScaleSegment rebuilds one segment
 * according to its type. Segment types it does not recognize are passed through unscaled, as the
 * same objects.
 */
using Avalonia;
using Avalonia.Media;
using System;

public static class PathGeometryHelper
{
    /// <summary>
    /// Throws ArgumentNullException for a null geometry; a geometry with no figures yields an empty
    /// PathGeometry.
    /// </summary>
    public static PathGeometry Scale(PathGeometry geometry, double scaleX, double scaleY)
    {
        if (geometry == null)
            throw new ArgumentNullException(nameof(geometry));

        var newGeometry = new PathGeometry();

        foreach (var figure in geometry.Figures)
        {
            var newFigure = ScaleFigure(figure, scaleX, scaleY);
            newGeometry.Figures.Add(newFigure);
        }

        return newGeometry;
    }

    private static PathFigure ScaleFigure(PathFigure figure, double scaleX, double scaleY)
    {
        // IsClosed and IsFilled are copied so the scaled figure is closed and filled like the
        // source.
        var newFigure = new PathFigure
        {
            StartPoint = new Point(
                figure.StartPoint.X * scaleX,
                figure.StartPoint.Y * scaleY
            ),
            IsClosed = figure.IsClosed,
            IsFilled = figure.IsFilled
        };

        foreach (var segment in figure.Segments)
        {
            newFigure.Segments.Add(ScaleSegment(segment, scaleX, scaleY));
        }

        return newFigure;
    }

    private static PathSegment ScaleSegment(PathSegment segment, double scaleX, double scaleY)
    {
        switch (segment)
        {
            // Example: with scaleX 2 and scaleY 0.5, a line to (10, 4) becomes a line to (20, 2).
            case LineSegment line:
                return new LineSegment
                {
                    Point = new Point(
                        line.Point.X * scaleX,
                        line.Point.Y * scaleY
                    )
                };

            case BezierSegment bezier:
                return new BezierSegment
                {
                    Point1 = new Point(
                        bezier.Point1.X * scaleX,
                        bezier.Point1.Y * scaleY
                    ),
                    Point2 = new Point(
                        bezier.Point2.X * scaleX,
                        bezier.Point2.Y * scaleY
                    ),
                    Point3 = new Point(
                        bezier.Point3.X * scaleX,
                        bezier.Point3.Y * scaleY
                    )
                };

            case QuadraticBezierSegment qBezier:
                return new QuadraticBezierSegment
                {
                    Point1 = new Point(
                        qBezier.Point1.X * scaleX,
                        qBezier.Point1.Y * scaleY
                    ),
                    Point2 = new Point(
                        qBezier.Point2.X * scaleX,
                        qBezier.Point2.Y * scaleY
                    )
                };

            // The arc's radii are scaled by the same factors as its end point, while the rotation
            // angle, large-arc flag and sweep direction are copied unchanged.
            case ArcSegment arc:
                return new ArcSegment
                {
                    Point = new Point(
                        arc.Point.X * scaleX,
                        arc.Point.Y * scaleY
                    ),
                    Size = new Size(
                        arc.Size.Width * scaleX,
                        arc.Size.Height * scaleY
                    ),
                    RotationAngle = arc.RotationAngle,
                    IsLargeArc = arc.IsLargeArc,
                    SweepDirection = arc.SweepDirection
                };

            // Poly segments are rebuilt point by point, keeping point order and count.
            case PolyLineSegment polyLine:
                var newPolyLine = new PolyLineSegment();
                foreach (var p in polyLine.Points)
                {
                    newPolyLine.Points.Add(new Point(p.X * scaleX, p.Y * scaleY));
                }
                return newPolyLine;

            case PolyBezierSegment polyBezier:
                var newPolyBezier = new PolyBezierSegment();
                foreach (var p in polyBezier.Points)
                {
                    newPolyBezier.Points.Add(new Point(p.X * scaleX, p.Y * scaleY));
                }
                return newPolyBezier;

            default:
                // 对于其他类型的线段，返回原始
                return CloneSegment(segment);
        }
    }

    /// <summary>
    /// Returns the very segment passed in, so the new figure holds the same object as the source
    /// figure and its coordinates stay unscaled. Activator.CreateInstance needs a public
    /// parameterless constructor on the segment's type and throws otherwise.
    /// </summary>
    private static PathSegment CloneSegment(PathSegment segment)
    {
        // 对于未特别处理的段，直接返回原始对象
        Activator.CreateInstance(segment.GetType());
        return segment;
    }
}
