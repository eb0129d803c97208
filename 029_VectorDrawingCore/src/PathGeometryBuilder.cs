/*
 * Builds and reshapes WPF path geometries. The list-based overloads of GetSmallestPathGeometry
 * turn point outlines into closed line figures, moved so that their bounding box starts at (0, 0),
 * and return the original offset and size in a PathGeometryInfo. The multi-outline overload first
 * scales the points and thins each outline with GetOptimizatedLine, whose threshold is
 * MinFootPointDitance. The PathGeometry overload and ToSmallestPathGeometry apply the same
 * translation to existing geometries, the first as a copy and the second in place.
 * GetSimplePathGeometry expands polylines into single line segments, and Scale builds a scaled
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using Geometrys;

namespace VectorDrawing.Core
{
    public class PathGeometryBuilder
    {
        /// <summary>
        /// Starting value of MinFootPointDitance: GetOptimizatedLine drops a point lying closer
        /// than one unit to the chord joining its neighbours.
        /// </summary>
        private const double DefaultMinFootPointDitance = 1.0;

        public PathGeometryBuilder()
        {
            this.MinFootPointDitance = DefaultMinFootPointDitance;
        }

        public PathGeometryInfo GetSmallestPathGeometry(List<List<System.Windows.Point>> outlines, double scaleX, double scaleY)
        {
            // Bounds are taken over every scaled point before thinning, and each figure is then
            // shifted by (−minX, −minY). For example, points (10, 20), (30, 20) and (30, 40) with
            // scales 2 and 1 become (20, 20), (60, 20) and (60, 40). The figure then starts at (0,
            // 0) with segments to (40, 0) and (40, 20), and Rect is (20, 20, 40, 20).
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            List<List<System.Windows.Point>> newOutlines = new List<List<System.Windows.Point>>();
            foreach (List<System.Windows.Point> outline in outlines)
            {               
                List<System.Windows.Point> newOutline = new List<System.Windows.Point>();
                foreach (System.Windows.Point point in outline)
                {
                    System.Windows.Point newPoint = new System.Windows.Point(point.X * scaleX, point.Y * scaleY);
                    newOutline.Add(newPoint);

                    if (newPoint.X < minX) minX = newPoint.X;
                    if (newPoint.X > maxX) maxX = newPoint.X;
                    if (newPoint.Y < minY) minY = newPoint.Y;
                    if (newPoint.Y > maxY) maxY = newPoint.Y;
                }
                newOutlines.Add(GetOptimizatedLine(newOutline));
            }

            PathGeometry pathGeometry = new PathGeometry();
            foreach (List<System.Windows.Point> line in newOutlines)
            {
                PathFigure pathFigure = new PathFigure();
                pathGeometry.Figures.Add(pathFigure);
                // A closed figure joins the last point back to the start, so the start point is
                // not repeated as a segment.
                pathFigure.IsClosed = true;
                // line[0] is read without a check, so every outline must keep at least one point.
                pathFigure.StartPoint = new System.Windows.Point(line[0].X - minX, line[0].Y - minY);
                for (int i = 1; i < line.Count; i++)
                {
                    System.Windows.Point newPoint = line[i];
                    System.Windows.Point nextPoint = new System.Windows.Point(newPoint.X - minX, newPoint.Y - minY);
                    pathFigure.Segments.Add(new LineSegment() { Point = nextPoint });
                }
            }

            PathGeometryInfo info = new PathGeometryInfo();
            info.Rect = new System.Windows.Rect(minX, minY, maxX - minX, maxY - minY);
            info.PathGeometry = pathGeometry;

            return info;
        }

        public PathGeometryInfo GetSmallestPathGeometry(List<System.Windows.Point> path)
        {
            // Same layout as the multi-outline overload but for a single path, with no scaling or
            // thinning. path must be non-empty, because path[0] becomes the start point.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (System.Windows.Point point in path)
            {
                if (point.X < minX) minX = point.X;
                if (point.X > maxX) maxX = point.X;
                if (point.Y < minY) minY = point.Y;
                if (point.Y > maxY) maxY = point.Y;
            }

            PathGeometry pathGeometry = new PathGeometry();

            PathFigure pathFigure = new PathFigure();
            pathGeometry.Figures.Add(pathFigure);
            pathFigure.IsClosed = true;
            pathFigure.StartPoint = new System.Windows.Point(path[0].X - minX, path[0].Y - minY);
            for (int i = 1; i < path.Count; i++)
            {
                System.Windows.Point point = path[i];
                System.Windows.Point nextPoint = new System.Windows.Point(point.X - minX, point.Y - minY);
                pathFigure.Segments.Add(new LineSegment() { Point = nextPoint });
            }

            PathGeometryInfo info = new PathGeometryInfo();
            info.Rect = new System.Windows.Rect(minX, minY, maxX - minX, maxY - minY);
            info.PathGeometry = pathGeometry;

            return info;
        }

        public PathGeometry GetSmallestPathGeometry(PathGeometry pathGeometry)
        {
            // Returns a new geometry with every point moved by the negated top-left of
            // pathGeometry.Bounds. Line, polyline, Bézier, poly-Bézier and arc segments are copied
            // with their stroke and join flags, and any other segment type throws
            // NotImplementedException. Arc size, rotation and sweep are kept unchanged, since a
            // translation does not affect them.
            Rect rect = pathGeometry.Bounds;
            PathGeometry smallest = new PathGeometry();
            foreach (PathFigure pathFigure in pathGeometry.Figures)
            {
                PathFigure newPathFigure = new PathFigure();
                smallest.Figures.Add(newPathFigure);
                newPathFigure.IsClosed = pathFigure.IsClosed;
                newPathFigure.StartPoint = GetNewPoint(pathFigure.StartPoint, rect);
                foreach (PathSegment pathSegment in pathFigure.Segments)
                {
                    if (pathSegment is LineSegment)
                    {
                        LineSegment lineSegment = pathSegment as LineSegment;
                        LineSegment newLineSegment = new LineSegment() { Point = GetNewPoint(lineSegment.Point, rect), IsStroked = pathSegment.IsStroked, IsSmoothJoin = pathSegment.IsSmoothJoin };
                        newPathFigure.Segments.Add(newLineSegment);
                    }
                    else if (pathSegment is PolyLineSegment)
                    {
                        PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;
                        PolyLineSegment newPolyLineSegment = new PolyLineSegment() { IsSmoothJoin = polyLineSegment.IsSmoothJoin, IsStroked = polyLineSegment.IsStroked };
                        foreach (System.Windows.Point point in polyLineSegment.Points)
                        {
                            newPolyLineSegment.Points.Add(GetNewPoint(point, rect));
                        }
                        newPathFigure.Segments.Add(newPolyLineSegment);
                    }
                    else if (pathSegment is BezierSegment)
                    {
                        BezierSegment bezierSegment = pathSegment as BezierSegment;
                        BezierSegment newBezierSegment = new BezierSegment() { IsStroked = pathSegment.IsStroked, IsSmoothJoin = pathSegment.IsSmoothJoin };
                        newBezierSegment.Point1 = GetNewPoint(bezierSegment.Point1, rect);
                        newBezierSegment.Point2 = GetNewPoint(bezierSegment.Point2, rect);
                        newBezierSegment.Point3 = GetNewPoint(bezierSegment.Point3, rect);
                        newPathFigure.Segments.Add(newBezierSegment);
                    }
                    else if (pathSegment is PolyBezierSegment)
                    {
                        PolyBezierSegment polyBezierSegment = pathSegment as PolyBezierSegment;
                        PolyBezierSegment newPolyBezierSegment = new PolyBezierSegment() { IsStroked = pathSegment.IsStroked, IsSmoothJoin = pathSegment.IsSmoothJoin };
                        foreach (System.Windows.Point point in polyBezierSegment.Points)
                        {
                            newPolyBezierSegment.Points.Add(GetNewPoint(point, rect));
                        }
                        newPathFigure.Segments.Add(newPolyBezierSegment);
                    }
                    else if (pathSegment is ArcSegment)
                    {
                        ArcSegment arcSegment = pathSegment as ArcSegment;
                        ArcSegment newArcSegment = new ArcSegment()
                        {
                            IsStroked = pathSegment.IsStroked,
                            IsSmoothJoin = pathSegment.IsSmoothJoin,
                            IsLargeArc = arcSegment.IsLargeArc,
                            RotationAngle = arcSegment.RotationAngle,
                            Size = arcSegment.Size,
                            SweepDirection = arcSegment.SweepDirection,
                            Point = GetNewPoint(arcSegment.Point, rect)
                        };
                        newPathFigure.Segments.Add(newArcSegment);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }
            }
            return smallest;
        }

        public PathGeometry ToSmallestPathGeometry(PathGeometry pathGeometry)
        {
            // Moves the points of pathGeometry itself and returns the same instance; if Bounds
            // already starts at (0, 0), nothing is touched. Only line and Bézier segments are
            // handled; any other segment type throws NotImplementedException.
            Rect rect = pathGeometry.Bounds;
            if (rect.Left == 0 && rect.Top == 0) return pathGeometry;

            foreach (PathFigure pathFigure in pathGeometry.Figures)
            {
                // rect is read once before any point moves, so every point gets the same offset,
                // even though Bounds would change as the points are shifted.
                pathFigure.StartPoint = GetNewPoint(pathFigure.StartPoint, rect);
                foreach (PathSegment pathSegment in pathFigure.Segments)
                {
                    if (pathSegment is LineSegment)
                    {
                        LineSegment lineSegment = pathSegment as LineSegment;
                        lineSegment.Point = GetNewPoint(lineSegment.Point, rect);
                    }
                    else if (pathSegment is BezierSegment)
                    {
                        BezierSegment bezierSegment = pathSegment as BezierSegment;
                        bezierSegment.Point1 = GetNewPoint(bezierSegment.Point1, rect);
                        bezierSegment.Point2 = GetNewPoint(bezierSegment.Point2, rect);
                        bezierSegment.Point3 = GetNewPoint(bezierSegment.Point3, rect);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }
            }

            return pathGeometry;
        }

        public PathGeometry GetSimplePathGeometry(PathGeometry pathGeometry)
        {
            // Copies each figure, replacing every PolyLineSegment with one LineSegment per point
            // in the same order. Those new segments keep LineSegment's default stroke and join
            // flags.
            PathGeometry newPathGeometry = new PathGeometry();
            foreach (PathFigure pathFigure in pathGeometry.Figures)
            {
                PathFigure newPathFigure = new PathFigure()
                {
                    IsClosed = pathFigure.IsClosed,
                    StartPoint = pathFigure.StartPoint
                };
                foreach (PathSegment pathSegment in pathFigure.Segments)
                {
                    if (pathSegment is PolyLineSegment)
                    {
                        PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;
                        foreach (System.Windows.Point point in polyLineSegment.Points)
                        {
                            LineSegment lineSegment = new LineSegment() { Point = point };
                            newPathFigure.Segments.Add(lineSegment);
                        }
                    }
                    else
                    {
                        // Clone gives the new figure its own copy of the segment, so no segment is
                        // shared with the source geometry.
                        newPathFigure.Segments.Add(pathSegment.Clone());
                    }
                }
                newPathGeometry.Figures.Add(newPathFigure);
            }
            return newPathGeometry;
        }

        /// <summary>
        /// Builds a scaled copy.
        /// </summary>
        public PathGeometry Scale(PathGeometry pathGeometry, double scaleX, double scaleY)
        {
            // Each point goes through the Scale extension with both factors. Only the arc copies
            // its IsStroked flag, and a segment of any other type is skipped rather than raising
            // an error.
            PathGeometry newPathGeometry = new PathGeometry();
            foreach (PathFigure pathFigure in pathGeometry.Figures)
            {
                PathFigure newPathFigure = new PathFigure();
                newPathFigure.IsClosed = pathFigure.IsClosed;
                newPathFigure.StartPoint = pathFigure.StartPoint.Scale(scaleX, scaleY);
                newPathGeometry.Figures.Add(newPathFigure);

                foreach (PathSegment pathSegment in pathFigure.Segments)
                {
                    if (pathSegment is LineSegment)
                    {
                        LineSegment lineSegment = pathSegment as LineSegment;
                        LineSegment newLineSegment = new LineSegment() { Point = lineSegment.Point.Scale(scaleX, scaleY) };
                        newPathFigure.Segments.Add(newLineSegment);
                    }
                    else if (pathSegment is PolyLineSegment)
                    {
                        PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;
                        PolyLineSegment newPolyLineSegment = new PolyLineSegment();
                        polyLineSegment.Points.ToList().ForEach(p => newPolyLineSegment.Points.Add(p.Scale(scaleX, scaleY)));
                        newPathFigure.Segments.Add(newPolyLineSegment);
                    }
                    else if (pathSegment is BezierSegment)
                    {
                        BezierSegment bezierSegment = pathSegment as BezierSegment;
                        BezierSegment newBezierSegment = new BezierSegment();
                        newBezierSegment.Point1 = bezierSegment.Point1.Scale(scaleX, scaleY);
                        newBezierSegment.Point2 = bezierSegment.Point2.Scale(scaleX, scaleY);
                        newBezierSegment.Point3 = bezierSegment.Point3.Scale(scaleX, scaleY);
                        newPathFigure.Segments.Add(newBezierSegment);
                    }
                    else if (pathSegment is PolyBezierSegment)
                    {
                        PolyBezierSegment polyBezierSegment = pathSegment as PolyBezierSegment;
                        PolyBezierSegment newPolyBezierSegment = new PolyBezierSegment();
                        polyBezierSegment.Points.ToList().ForEach(p => newPolyBezierSegment.Points.Add(p.Scale(scaleX, scaleY)));
                        newPathFigure.Segments.Add(newPolyBezierSegment);
                    }
                    else if (pathSegment is ArcSegment)
                    {
                        ArcSegment arcSegment = pathSegment as ArcSegment;
                        ArcSegment newArcSegment = new ArcSegment();
                        newArcSegment.Point = arcSegment.Point.Scale(scaleX, scaleY);
                        newArcSegment.IsLargeArc = arcSegment.IsLargeArc;
                        newArcSegment.SweepDirection = arcSegment.SweepDirection;
                        newArcSegment.RotationAngle = arcSegment.RotationAngle;
                        newArcSegment.IsStroked = arcSegment.IsStroked;
                        // Arc radii are scaled per axis, so a circular arc becomes elliptical when
                        // scaleX and scaleY differ.
                        newArcSegment.Size = new Size(arcSegment.Size.Width * scaleX, arcSegment.Size.Height * scaleY);
                        newPathFigure.Segments.Add(newArcSegment);
                    }
                }

            }
            return newPathGeometry;
        }

        /// <summary>
        /// Shifts a point so that the top-left corner of rect maps to (0, 0).
        /// </summary>
        private static System.Windows.Point GetNewPoint(System.Windows.Point point, Rect rect)
        {
            return new System.Windows.Point(point.X - rect.Left, point.Y - rect.Top);
        }

        /// <summary>
        /// Distance threshold for GetOptimizatedLine; the constructor sets it to 1.0.
        /// </summary>
        public double MinFootPointDitance { get; set; }

        public List<System.Windows.Point> GetOptimizatedLine(IEnumerable<System.Windows.Point> line)
        {
            // Greedy thinning in one pass. Every incoming point is appended, but first the last
            // kept point is removed if it lies within MinFootPointDitance of the chord from the
            // point before it to the incoming point, as measured by Line.GetDistance. The first
            // and last input points are never removed.
            List<System.Windows.Point> optimizatedLine = new List<System.Windows.Point>();
            // Collects the points dropped in the current run of removals. Another removal is
            // allowed only while all of them stay within the threshold of the new, longer chord,
            // so the drift of a run cannot grow past the threshold.
            List<System.Windows.Point> removedPoints = new List<System.Windows.Point>();
            foreach (System.Windows.Point point in line)
            {
                System.Windows.Point newPoint = new System.Windows.Point(point.X, point.Y);
                if (optimizatedLine.Count > 1)
                {
                    System.Windows.Point p1 = optimizatedLine[optimizatedLine.Count - 2];
                    Line zhangYiLine = new Line(p1, newPoint);
                    System.Windows.Point removedPoint = optimizatedLine.Last();
                    double distance = zhangYiLine.GetDistance(removedPoint);
                    if (distance < MinFootPointDitance)
                    {
                        bool ok = true;
                        foreach (System.Windows.Point removedPoint2 in removedPoints)
                        {
                            distance = zhangYiLine.GetDistance(removedPoint2);
                            if (distance > MinFootPointDitance)
                            {
                                ok = false; break;
                            }
                        }

                        if (ok)
                        {
                            optimizatedLine.RemoveAt(optimizatedLine.Count - 1);
                            removedPoints.Add(removedPoint);
                        }
                        else
                        {
                            // A failed check keeps the last point and starts a new run of
                            // removals.
                            removedPoints.Clear();
                        }
                    }
                    else removedPoints.Clear();
                }
                // For (0, 0), (1, 0), (2, 0), the middle point lies on the chord from (0, 0) to
                // (2, 0) and is removed, leaving (0, 0) and (2, 0).
                optimizatedLine.Add(newPoint);
            }
            return optimizatedLine;
        }
    }

    /// <summary>
    /// Result of the list-based GetSmallestPathGeometry overloads: a geometry whose bounding box
    /// starts at (0, 0), and Rect, the position and size of that box before the shift.
    /// </summary>
    public class PathGeometryInfo
    {
        public PathGeometry PathGeometry { get; set; }
        public Rect Rect { get; set; }
    }
}
