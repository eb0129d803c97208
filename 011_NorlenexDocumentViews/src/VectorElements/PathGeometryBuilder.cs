/*
 * Builds Avalonia path geometries from point outlines and existing geometries. It either moves
 * every point so that the bounding box's top-left corner lands at the origin, scales a geometry,
 * or expands polyline segments into single lines. The point-list overloads track the minimum and
 * maximum coordinates in one pass, then emit closed figures of line segments offset by that
 * minimum. They return the offset and size in a PathGeometryInfo so the caller can place the shape
 * back where it was. Outlines can also be thinned by GetOptimizatedLine, which drops nearly
 * collinear points using the MinFootPointDitance threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using Geometrys;
using norlenex.util;
using Avalonia.Collections;

namespace Norlenex.Document.Views.VectorElements
{
    /// <summary>
    /// PathGeometryを構築するためのクラスです。
    /// </summary>
    public class PathGeometryBuilder
    {
        private const double DefaultMinFootPointDitance = 1;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public PathGeometryBuilder()
        {
            // With the threshold at 1, GetOptimizatedLine drops a point only when its distance to
            // the line between its neighbours is below one unit.
            MinFootPointDitance = 1;
        }

        /// <summary>
        /// 最小のPathGeometryを取得します。
        /// </summary>
        /// <returns>PathGeometry情報。</returns>
        public PathGeometryInfo GetSmallestPathGeometry(List<List<Point>> outlines, double scaleX, double scaleY)
        {
            // The extremes start at the opposite limits so that the first point sets all four of
            // them.
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;

            var newOutlines = new List<List<Point>>();
            foreach (var outline in outlines)
            {
                var newOutline = new List<Point>();
                foreach (var point in outline)
                {
                    // Scaling happens before the bounds are tracked, so minX and the other
                    // extremes are in scaled units. For example, (2,4) and (6,10) at scale 0.5
                    // become (1,2) and (3,5), giving Rect (1,2,2,3).
                    var newPoint = new Point(point.X * scaleX, point.Y * scaleY);
                    newOutline.Add(newPoint);
                    if (newPoint.X < minX) minX = newPoint.X;
                    if (newPoint.X > maxX) maxX = newPoint.X;
                    if (newPoint.Y < minY) minY = newPoint.Y;
                    if (newPoint.Y > maxY) maxY = newPoint.Y;
                }

                // Bounds come from all scaled points, including those the optimizer removes. The
                // optimizer only drops interior points, so the box still encloses every kept
                // point.
                newOutlines.Add(GetOptimizatedLine(newOutline));
            }

            var geometry = new PathGeometry();
            foreach (var outline in newOutlines)
            {
                var pathFigure = new PathFigure();
                geometry.Figures.Add(pathFigure);
                pathFigure.IsClosed = true;
                // Each outline must hold at least one point, because outline[0] is read here.
                // Subtracting the shared minimum puts the combined shapes' top-left corner at
                // (0,0); with the example above, the start point (1,2) becomes (0,0).
                pathFigure.StartPoint = new Point(outline[0].X - minX, outline[0].Y - minY);
                for (var j = 1; j < outline.Count; j++)
                {
                    var temp = outline[j];
                    var temp2 = new Point(temp.X - minX, temp.Y - minY);
                    // Every point after the first becomes a straight segment. IsClosed adds the
                    // closing edge back to the start, so no duplicate end point is needed.
                    pathFigure.Segments.Add(new LineSegment() { Point = temp2 });
                }
            }

            // Rect keeps the scaled offset that was removed from the points, so drawing the
            // geometry at Rect's position restores its original place.
            return new PathGeometryInfo()
            {
                Rect = new Rect(minX, minY, maxX - minX, maxY - minY),
                PathGeometry = geometry
            };
        }

        /// <summary>
        /// 最小のPathGeometryを取得します。
        /// </summary>
        /// <returns>PathGeometry情報。</returns>
        public PathGeometryInfo GetSmallestPathGeometry(List<Point> path)
        {
            // Same as the outline overload but for one path, with no scaling and no point
            // thinning.
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;

            foreach (var point in path)
            {
                if (point.X < minX) minX = point.X;
                if (point.X > maxX) maxX = point.X;
                if (point.Y < minY) minY = point.Y;
                if (point.Y > maxY) maxY = point.Y;
            }

            var geometry = new PathGeometry();
            var pathFigure = new PathFigure();
            geometry.Figures.Add(pathFigure);
            pathFigure.IsClosed = true;
            // The path must contain at least one point, because path[0] is read here.
            pathFigure.StartPoint = new Point(path[0].X - minX, path[0].Y - minY);
            for (var j = 1; j < path.Count; j++)
            {
                var temp = path[j];
                var temp2 = new Point(temp.X - minX, temp.Y - minY);
                pathFigure.Segments.Add(new LineSegment() { Point = temp2 });
            }

            return new PathGeometryInfo()
            {
                Rect = new Rect(minX, minY, maxX - minX, maxY - minY),
                PathGeometry = geometry
            };
        }

        /// <summary>
        /// 最小のPathGeometryを取得します。
        /// </summary>
        /// <returns>PathGeometry。</returns>
        public PathGeometry GetSmallestPathGeometry(PathGeometry pathGeometry)
        {
            // The bounds are read once, before copying, so every point in every figure is shifted
            // by the same offset.
            var rect = pathGeometry.Bounds;

            var newPathGeometry = new PathGeometry();
            foreach (var oldPathFigure in pathGeometry.Figures)
            {
                var newPathFigure = new PathFigure();
                newPathGeometry.Figures.Add(newPathFigure);
                // Each figure keeps its open or closed state; only coordinates change.
                newPathFigure.IsClosed = oldPathFigure.IsClosed;
                newPathFigure.StartPoint = GetNewPoint(oldPathFigure.StartPoint, rect);
                foreach (var oldSegment in oldPathFigure.Segments)
                {
                    // Each supported segment type is copied field by field with its points
                    // shifted. Any other segment type throws NotImplementedException.
                    if (oldSegment is LineSegment)
                    {
                        var lineSegment = oldSegment as LineSegment;
                        var newlineSegment = new LineSegment { Point = GetNewPoint(lineSegment.Point, rect), IsStroked = oldSegment.IsStroked };
                        newPathFigure.Segments.Add(newlineSegment);
                    }
                    else if (oldSegment is PolyLineSegment)
                    {
                        var polyLineSegment = oldSegment as PolyLineSegment;
                        var newPolyLineSegment = new PolyLineSegment { IsStroked = polyLineSegment.IsStroked };
                        foreach (var oldPoint in polyLineSegment.Points)
                            newPolyLineSegment.Points.Add(GetNewPoint(oldPoint, rect));

                        newPathFigure.Segments.Add(newPolyLineSegment);
                    }
                    else if (oldSegment is BezierSegment)
                    {
                        var bezierSegment = oldSegment as BezierSegment;
                        var newBezierSegment = new BezierSegment { IsStroked = oldSegment.IsStroked };
                        newBezierSegment.Point1 = GetNewPoint(bezierSegment.Point1, rect);
                        newBezierSegment.Point2 = GetNewPoint(bezierSegment.Point2, rect);
                        newBezierSegment.Point3 = GetNewPoint(bezierSegment.Point3, rect);
                        newPathFigure.Segments.Add(newBezierSegment);
                    }
                    else if (oldSegment is PolyBezierSegment)
                    {
                        var polyBezierSegment = oldSegment as PolyBezierSegment;
                        var newPolyBezierSegment = new PolyBezierSegment { IsStroked = oldSegment.IsStroked };
                        foreach (var oldPoint in polyBezierSegment.Points)
                            newPolyBezierSegment.Points.Add(GetNewPoint(oldPoint, rect));

                        newPathFigure.Segments.Add(newPolyBezierSegment);
                    }
                    else if (oldSegment is ArcSegment)
                    {
                        var arcSegment = oldSegment as ArcSegment;
                        // Arc radii, rotation and direction do not change under translation, so
                        // only the end point is shifted.
                        var newArcSegment = new ArcSegment
                        {
                            Point = GetNewPoint(arcSegment.Point, rect),
                            IsLargeArc = arcSegment.IsLargeArc,
                            IsStroked = oldSegment.IsStroked,
                            RotationAngle = arcSegment.RotationAngle,
                            Size = arcSegment.Size,
                            SweepDirection = arcSegment.SweepDirection
                        };

                        newPathFigure.Segments.Add(newArcSegment);
                    }
                    else
                        throw new NotImplementedException();
                }
            }
            return newPathGeometry;
        }

        /// <summary>
        /// 最小の大きさをもつPathGeometryに変換します。
        /// </summary>
        /// <returns>PathGeometry。</returns>
        public PathGeometry ToSmallestPathGeometry(PathGeometry pathGeometry)
        {
            // Unlike GetSmallestPathGeometry, this overload edits the given geometry in place and
            // returns the same instance. The bounds are captured before any point moves.
            var rect = pathGeometry.Bounds;
            // A geometry already at the origin is returned untouched and skips the walk over its
            // figures.
            if (rect.Left == 0 && rect.Top == 0)
                return pathGeometry;

            foreach (var pathFigure in pathGeometry.Figures)
            {
                pathFigure.StartPoint = GetNewPoint(pathFigure.StartPoint, rect);
                foreach (var segment in pathFigure.Segments)
                {
                    // Only line and cubic Bezier segments are handled here. Any other type throws,
                    // even when the other overload could move it.
                    if (segment is LineSegment)
                    {
                        (segment as LineSegment).Point = GetNewPoint((segment as LineSegment).Point, rect);
                    }
                    else if (segment is BezierSegment)
                    {
                        (segment as BezierSegment).Point1 = GetNewPoint((segment as BezierSegment).Point1, rect);
                        (segment as BezierSegment).Point2 = GetNewPoint((segment as BezierSegment).Point2, rect);
                        (segment as BezierSegment).Point3 = GetNewPoint((segment as BezierSegment).Point3, rect);
                    }
                    else
                        throw new NotImplementedException();
                }
            }
            return pathGeometry;
        }

        /// <summary>
        /// 簡易化したPathGeometryを取得します。
        /// </summary>
        /// <returns>PathGeometry。</returns>
        public PathGeometry GetSimplePathGeometry(PathGeometry pathGeometry)
        {
            var result = new PathGeometry();
            foreach (var pathFigure in pathGeometry.Figures)
            {
                // The start point and closed state are copied as they are, so the result covers
                // the same area as the input.
                var newPathFigure = new PathFigure() { IsClosed = pathFigure.IsClosed, StartPoint = pathFigure.StartPoint };
                foreach (var segment in pathFigure.Segments)
                {
                    // A polyline with n points becomes n separate line segments in the same order.
                    // Every other segment is cloned so the result shares no segment objects with
                    // the input.
                    if (segment is PolyLineSegment)
                    {
                        foreach (var point in (segment as PolyLineSegment).Points)
                        {
                            var lineSegment = new LineSegment() { Point = point };
                            newPathFigure.Segments.Add(lineSegment);
                        }
                    }
                    else
                        newPathFigure.Segments.Add(segment.Clone());
                }

                result.Figures.Add(newPathFigure);
            }

            return result;
        }

        /// <summary>
        /// 拡大縮小したPathGeometryを取得します。
        /// </summary>
        /// <param name="pathGeometry">PathGeometry。</param>
        /// <param name="scaleX">横倍率。</param>
        /// <param name="scaleY">縦倍率。</param>
        /// <returns>PathGeometry。</returns>
        public PathGeometry Scale(PathGeometry pathGeometry, double scaleX, double scaleY)
        {
            // Builds a new geometry and leaves the input unchanged. Every coordinate is multiplied
            // by Point.Scale with the same two factors.
            var result = new PathGeometry();

            foreach (var oldPathFigure in pathGeometry.Figures)
            {
                var newPathFigure = new PathFigure();
                newPathFigure.IsClosed = oldPathFigure.IsClosed;
                newPathFigure.StartPoint = oldPathFigure.StartPoint.Scale(scaleX, scaleY);
                result.Figures.Add(newPathFigure);
                // Segment types not listed below match no branch and are left out of the result.
                foreach (var segment in oldPathFigure.Segments)
                {
                    if (segment is LineSegment)
                    {
                        var temp = segment as LineSegment;
                        var newLienSegment = new LineSegment() { Point = temp.Point.Scale(scaleX, scaleY) };
                        newPathFigure.Segments.Add(newLienSegment);
                    }
                    else if (segment is PolyLineSegment)
                    {
                        var temp = segment as PolyLineSegment;
                        var newPolyLineSegment = new PolyLineSegment();
                        // Points are enumerated from a copy of the source collection and added in
                        // the same order to the new segment.
                        temp.Points.ToList().ForEach(p => newPolyLineSegment.Points.Add(p.Scale(scaleX, scaleY)));
                        newPathFigure.Segments.Add(newPolyLineSegment);
                    }
                    else if (segment is BezierSegment)
                    {
                        var temp = segment as BezierSegment;
                        var newBezierSegment = new BezierSegment();
                        newBezierSegment.Point1 = temp.Point1.Scale(scaleX, scaleY);
                        newBezierSegment.Point2 = temp.Point2.Scale(scaleX, scaleY);
                        newBezierSegment.Point3 = temp.Point3.Scale(scaleX, scaleY);
                        newPathFigure.Segments.Add(newBezierSegment);
                    }
                    else if (segment is PolyBezierSegment)
                    {
                        var temp = segment as PolyBezierSegment;
                        var newPolyBezierSegment = new PolyBezierSegment();
                        temp.Points.ToList().ForEach(p => newPolyBezierSegment.Points.Add(p.Scale(scaleX, scaleY)));
                        newPathFigure.Segments.Add(newPolyBezierSegment);
                    }
                    else if (segment is ArcSegment)
                    {
                        var temp = segment as ArcSegment;
                        var newArcSegment = new ArcSegment();
                        newArcSegment.Point = temp.Point.Scale(scaleX, scaleY);
                        newArcSegment.IsLargeArc = temp.IsLargeArc;
                        newArcSegment.SweepDirection = temp.SweepDirection;
                        newArcSegment.RotationAngle = temp.RotationAngle;
                        newArcSegment.IsStroked = temp.IsStroked;
                        // Arc radii are stretched per axis, so a circle arc scaled by (2,1) gets
                        // an elliptical size. RotationAngle is copied unchanged.
                        newArcSegment.Size = new Size(temp.Size.Width * scaleX, temp.Size.Height * scaleY);
                        newPathFigure.Segments.Add(newArcSegment);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Moves a point by the rectangle's top-left corner. For example, (15,7) with a rect at
        /// (10,5) becomes (5,2).
        /// </summary>
        private static Point GetNewPoint(Point point, Rect rect)
        {
            return new Point(point.X - rect.Left, point.Y - rect.Top);
        }

        /// <summary>
        /// 最小足点距離を取得または設定します。
        /// 足点間の距離がこの値未満であれば、オプティマイズされます。
        /// </summary>
        public double MinFootPointDitance { get; set; }

        /// <summary>
        /// 折れ線の点の並びからオプティマイズされた折れ線を生成します。
        /// </summary>
        /// <param name="line">折れ線における点の並び。</param>
        /// <returns>オプティマイズされた折れ線上の点の並び。</returns>
        public List<Point> GetOptimizatedLine(IEnumerable<Point> line)
        {
            // newLine holds the points kept so far. optimizedPoints holds the points dropped in
            // the current run of removals, so a long run cannot drift away from the true shape.
            var newLine = new List<Point>();
            var optimizedPoints = new List<Point>();
            foreach (var point in line)
            {
                var newPoint = new Point(point.X, point.Y);
                // The first two points are always kept, so the first input point always survives;
                // empty input yields an empty list.
                if (newLine.Count > 1)
                {
                    // The candidate is the last kept point, tested against the line from the point
                    // before it to the incoming point.
                    var correctLine = new Line(newLine[newLine.Count - 2], newPoint);
                    var objecgPoint = newLine.Last();
                    // For example, with the threshold at 1, for (0,0), (5,0.4), (10,0): if
                    // GetDistance reports 0.4 for (5,0.4) against the line from (0,0) to (10,0),
                    // it is a removal candidate.
                    if (correctLine.GetDistance(objecgPoint) < MinFootPointDitance)
                    {
                        var exclude = true;
                        foreach (var optimizedPoint in optimizedPoints)
                        {
                            // Every earlier point dropped in this run must also lie within the
                            // threshold of the new line. This uses > rather than <, so a point
                            // exactly at the threshold still allows removal.
                            if (correctLine.GetDistance(optimizedPoint) > MinFootPointDitance)
                            {
                                exclude = false;
                                break;
                            }
                        }

                        if (exclude)
                        {
                            // The candidate is removed and remembered, so later lines in the same
                            // run are checked against it too.
                            newLine.RemoveAt(newLine.Count - 1);
                            optimizedPoints.Add(objecgPoint);
                        }
                        else
                            optimizedPoints.Clear();
                    }
                    else
                        optimizedPoints.Clear();
                }
                // The incoming point is always appended, so the last input point is always part of
                // the result.
                newLine.Add(newPoint);
            }

            return newLine;
        }
    }
}
