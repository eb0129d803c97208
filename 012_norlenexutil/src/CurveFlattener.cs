/*
 * Static helpers for sampling curves. They evaluate a cubic or quadratic Bézier, or an elliptical
 * ArcSegment, at a parameter t, estimate a cubic's length from its control points, and turn a
 * length and tolerance into a step count. A caller can pass the length estimate to CalculateSteps
 * to decide how many t values to feed the evaluators. No state is kept, so the methods can be
 * called in any order.
 */
using System;
using Avalonia;
using Avalonia.Media;

namespace norlenex.util
{
    /// <summary>
    /// 曲线离散化工具类
    /// </summary>
    public static class CurveFlattener
    {
        /// <summary>
        /// 计算三次贝塞尔曲线上的点
        /// </summary>
        public static Point CalculateBezierPoint(Point p0, Point p1, Point p2, Point p3, double t)
        {
            // These are the cubic Bernstein weights. At t = 0.5 they are 0.125, 0.375, 0.375 and
            // 0.125, which sum to 1, so the result is a weighted average of p0 through p3 that
            // starts at p0 and ends at p3.
            double oneMinusT = 1 - t;
            double tSquared = t * t;
            double oneMinusTSquared = oneMinusT * oneMinusT;
            double oneMinusTCubed = oneMinusTSquared * oneMinusT;
            double tCubed = tSquared * t;

            double x = oneMinusTCubed * p0.X +
                      3 * oneMinusTSquared * t * p1.X +
                      3 * oneMinusT * tSquared * p2.X +
                      tCubed * p3.X;

            double y = oneMinusTCubed * p0.Y +
                      3 * oneMinusTSquared * t * p1.Y +
                      3 * oneMinusT * tSquared * p2.Y +
                      tCubed * p3.Y;

            return new Point(x, y);
        }

        /// <summary>
        /// 计算二次贝塞尔曲线上的点
        /// </summary>
        public static Point CalculateQuadraticBezierPoint(Point p0, Point p1, Point p2, double t)
        {
            double oneMinusT = 1 - t;
            double oneMinusTSquared = oneMinusT * oneMinusT;
            double tSquared = t * t;

            double x = oneMinusTSquared * p0.X +
                      2 * oneMinusT * t * p1.X +
                      tSquared * p2.X;

            double y = oneMinusTSquared * p0.Y +
                      2 * oneMinusT * t * p1.Y +
                      tSquared * p2.Y;

            return new Point(x, y);
        }

        /// <summary>
        /// 计算圆弧上的点
        /// </summary>
        /// <param name="start">起点</param>
        /// <param name="arc">圆弧参数</param>
        /// <param name="t">参数 [0, 1]</param>
        /// <returns>圆弧上的点</returns>
        public static Point CalculateArcPoint(Point start, ArcSegment arc, double t)
        {
            // 获取圆弧参数
            double rotationAngle = arc.RotationAngle * Math.PI / 180.0;
            double rx = Math.Abs(arc.Size.Width);
            double ry = Math.Abs(arc.Size.Height);
            Point end = arc.Point;
            // With a zero radius or identical endpoints no ellipse can be solved, so t
            // interpolates along the straight chord instead.
            if (rx == 0 || ry == 0 || start == end)
                return new Point(start.X + (end.X - start.X) * t, start.Y + (end.Y - start.Y) * t);

            // 由端点参数求圆心参数
            double cos = Math.Cos(rotationAngle), sin = Math.Sin(rotationAngle);
            // The half-chord is rotated by minus the ellipse rotation to give (x1, y1): the start
            // point relative to the chord midpoint, in axis-aligned ellipse coordinates.
            double dx2 = (start.X - end.X) / 2, dy2 = (start.Y - end.Y) / 2;
            double x1 = cos * dx2 + sin * dy2;
            double y1 = -sin * dx2 + cos * dy2;
            // A lambda above 1 means the radii cannot span both endpoints, and scaling by its
            // square root makes the ellipse just fit. Example: rx = ry = 1, unrotated, chord from
            // (0,0) to (4,0) gives x1 = -2, y1 = 0 and lambda = 4, so both radii become 2.
            double lambda = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
            if (lambda > 1)
            {
                rx *= Math.Sqrt(lambda);
                ry *= Math.Sqrt(lambda);
            }
            bool sweep = arc.SweepDirection == SweepDirection.Clockwise;
            double num = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
            double den = rx * rx * y1 * y1 + ry * ry * x1 * x1;
            // Math.Max(0, …) keeps rounding after the lambda scaling from taking the root of a
            // tiny negative. The sign picks one of the two possible centers: it is negative when
            // IsLargeArc equals the clockwise flag.
            double coef = (arc.IsLargeArc == sweep ? -1 : 1) * Math.Sqrt(Math.Max(0, num / den));
            double cxp = coef * rx * y1 / ry;
            double cyp = -coef * ry * x1 / rx;
            double cx = cos * cxp - sin * cyp + (start.X + end.X) / 2;
            double cy = sin * cxp + cos * cyp + (start.Y + end.Y) / 2;
            double theta1 = Math.Atan2((y1 - cyp) / ry, (x1 - cxp) / rx);
            double sweepAngle = Math.Atan2((-y1 - cyp) / ry, (-x1 - cxp) / rx) - theta1;
            // A full turn is added or subtracted so clockwise arcs sweep by a positive angle and
            // counterclockwise arcs by a negative one.
            if (sweep && sweepAngle < 0) sweepAngle += 2 * Math.PI;
            else if (!sweep && sweepAngle > 0) sweepAngle -= 2 * Math.PI;

            // 计算圆弧上的点
            double angle = theta1 + t * sweepAngle;
            double x = rx * Math.Cos(angle);
            double y = ry * Math.Sin(angle);

            return new Point(cx + cos * x - sin * y, cy + sin * x + cos * y);
        }

        /// <summary>
        /// 计算离散化步数
        /// </summary>
        public static int CalculateSteps(double length, double tolerance, ToleranceType type)
        {
            // The count is length / tolerance rounded up, with a floor of 2. Example: length 10
            // and tolerance 3 give 4; length 1 and tolerance 5 give 1, raised to 2.
            return Math.Max(2, (int)Math.Ceiling(length / tolerance));
        }

        /// <summary>
        /// 估算曲线长度
        /// </summary>
        public static double EstimateBezierLength(Point p0, Point p1, Point p2, Point p3)
        {
            // This sums the three control-polygon edges, which is never less than the true curve
            // length.
            double length = 0;
            length += Distance(p0, p1);
            length += Distance(p1, p2);
            length += Distance(p2, p3);
            return length;
        }

        private static double Distance(Point a, Point b)
        {
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
