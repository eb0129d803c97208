/*
 * Provides a Clone extension that rebuilds a path segment as a new object of the same kind,
 * copying its points and, for arcs, also the size, rotation and flags.
 */
using Avalonia.Media;

namespace norlenex.util
{
    public static class PathSegmentExtensions
    {
        public static PathSegment Clone(this PathSegment segment)
        {
            if (segment is LineSegment line)
                return new LineSegment { Point = line.Point };
            if (segment is ArcSegment arc)
                return new ArcSegment
                {
                    Point = arc.Point,
                    Size = arc.Size,
                    RotationAngle = arc.RotationAngle,
                    IsLargeArc = arc.IsLargeArc,
                    SweepDirection = arc.SweepDirection
                };
            if (segment is BezierSegment bezier)
                return new BezierSegment
                {
                    Point1 = bezier.Point1,
                    Point2 = bezier.Point2,
                    Point3 = bezier.Point3
                };
            // Any segment not matched by these four checks, such as a polyline, comes back as the
            // same instance, so edits to the result also change the original.
            if (segment is QuadraticBezierSegment quad)
                return new QuadraticBezierSegment
                {
                    Point1 = quad.Point1,
                    Point2 = quad.Point2
                };
            // fallback
            return segment;
        }
    }
}
