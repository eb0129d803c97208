/*
 * Models a line through two points and projects other points onto it. The constructors store both
 * endpoints, the direction vector B - A and its length once. GetDistance builds on GetFootPoint,
 * and both are used by the triangle classes and the carving optimizer.
 */
using Avalonia;
using System;

namespace Geometrys
{
    /// <summary>
    /// 一条线
    /// </summary>
    public class Line
    {
        //从AB计算出垂足点的时候，会出现除数为0的情况
        //这时候当作值为0处理
        public const double ZeroValueFlag = 0.00000001;

        public Line(double x1, double y1, double x2, double y2)
        {
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;

            this.PointA = new Point(x1, y1);
            this.PointB = new Point(x2, y2);

            this.Vector = PointB - PointA;
            this.Length = this.Vector.Length;
        }

        public Line(Point pointA, Point pointB)
        {
            this.X1 = pointA.X;
            this.Y1 = pointA.Y;
            this.X2 = pointB.X;
            this.Y2 = pointB.Y;

            this.PointA = pointA;
            this.PointB = pointB;

            this.Vector = PointB - PointA;
            this.Length = this.Vector.Length;
        }

        /// <summary>
        /// 线的向量
        /// </summary>
        public Vector Vector { get; private set; }

        /// <summary>
        /// 线的起始点
        /// </summary>
        public Point PointA { get; private set; }

        /// <summary>
        /// 线的终点
        /// </summary>
        public Point PointB { get; private set; }

        public double X1 { get; private set; }
        public double Y1 { get; private set; }
        public double X2 { get; private set; }
        public double Y2 { get; private set; }

        /// <summary>
        /// 获取点到线的距离
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public double GetDistance(Point point)
        {
            // Gives the distance to the infinite line, not to the segment, because the foot is not
            // clamped.
            Point footPoint = GetFootPoint(point);
            Vector distance = (point - footPoint);
            return distance.Length;
        }

        /// <summary>
        /// 线长
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// 获取点到线的垂足（最短距离）
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Point GetFootPoint(Point point)
        {
            // Projects onto the line with factor = ((P - A)·(A - B)) / |A - B|² and foot = A +
            // factor·(A - B). Example: A (0,0), B (10,0), P (3,4) gives factor -0.3 and foot
            // (3,0); P (15,4) gives factor -1.5 and foot (15,0), beyond B. When the endpoints
            // coincide within the tolerance, the division would be by near zero, so A is returned
            // instead.
            double dx = this.PointA.X - this.PointB.X;
            double dy = this.PointA.Y - this.PointB.Y;
            if (Math.Abs(dx) < ZeroValueFlag && Math.Abs(dy) < ZeroValueFlag)
            {
                //AB两点重合，垂点就为任意一点
                return this.PointA;
            }
            else
            {
                double factor = (point.X - this.PointA.X) * (this.PointA.X - this.PointB.X) +
                    (point.Y - this.PointA.Y) * (this.PointA.Y - this.PointB.Y);
                factor /= (dx * dx + dy * dy);
                double x = this.PointA.X + factor * dx;
                double y = this.PointA.Y + factor * dy;
                return new Point(x, y);
            }
        }
    }
}
