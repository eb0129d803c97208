/*
 * Extension helpers for Avalonia path drawing: a turn direction for three points and the final
 * point of a path segment.
 */
using System.Linq;
using Avalonia;
using Avalonia.Media;
using dormerel.Print.Geometrys;

namespace Geometrys
{
    public static class GeometryUtil
    {
        /// <summary>
        /// Measures the angle from vector A→B to vector A→C with VectorAngleHelper.AngleBetween. A
        /// negative angle maps to Clockwise and anything else to CounterClockwise.
        /// </summary>
        public static SweepDirection GetSweepDirection(Point pointA, Point pointB, Point pointC)
        {
            Point v1 = (pointB - pointA);
            Point v2 = (pointC - pointA);
            double realFactor_1 = VectorAngleHelper.AngleBetween(v1, v2);
            return realFactor_1 < 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise;
        }

        /// <summary>
        /// For poly segments the last entry of Points is returned, which throws on an empty list.
        /// Segment types not listed here give null.
        /// </summary>
        public static Point? GetEndPoint(this PathSegment segment)
        {
            if (segment is LineSegment)
            {
                return (segment as LineSegment).Point;
            }
            if (segment is BezierSegment)
            {
                return (segment as BezierSegment).Point3;
            }
            if (segment is ArcSegment)
            {
                return (segment as ArcSegment).Point;
            }
            if (segment is PolyLineSegment)
            {
                return (segment as PolyLineSegment).Points.Last();
            }
            if (segment is PolyBezierSegment)
            {
                return (segment as PolyBezierSegment).Points.Last();
            }
            return null;
        }
    }
}
