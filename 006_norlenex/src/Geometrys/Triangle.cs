/*
 * Holds three fixed vertices and computes their incircle on first request, then caches it. The
 * vertices can only be set in the constructor, so the cached circle stays valid.
 */
using Avalonia;
using System;

namespace Geometrys
{
    /// <summary>
    /// 三角形
    /// </summary>
    public class Triangle
    {
        /// <summary>
        /// 内切圆
        /// </summary>
        private Circle _innerCircle = null;

        public Triangle(Point pointA,Point pointB,Point pointC)
        {
            PointA = pointA;
            PointB = pointB;
            PointC = pointC;
        }

        /// <summary>
        /// 顶点A
        /// </summary>
        public Point PointA { get; private set; }
        /// <summary>
        /// 顶点B
        /// </summary>
        public Point PointB { get; private set; }
        /// <summary>
        /// 顶点C
        /// </summary>
        public Point PointC { get; private set; }


        /// <summary>
        /// 内切圆
        /// </summary>
        public Circle InnerCircle 
        { 
            get 
            {
                if (this._innerCircle == null)
                {
                    _innerCircle = GetInnerCircle();
                }
                return this._innerCircle;
            } 
        }

        private Circle GetInnerCircle()
        {
            double x1 = PointA.X;
            double x2 = PointB.X;
            double x3 = PointC.X;
            double y1 = PointA.Y;
            double y2 = PointB.Y;
            double y3 = PointC.Y;
            //内切圆圆心
            double a = Math.Sqrt((x2 - x3) * (x2 - x3) + (y2 - y3) * (y2 - y3));
            double b = Math.Sqrt((x1 - x3) * (x1 - x3) + (y1 - y3) * (y1 - y3));
            double c = Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
            // The incenter is the average of the vertices, weighted by the opposite side lengths a
            // = |BC|, b = |AC| and c = |AB|. Example: A (0,0), B (4,0), C (0,3) gives a 5, b 3, c
            // 4 and center (1,1).
            double xH = (a * x1 + b * x2 + c * x3) / (a + b + c);
            double yH = (a * y1 + b * y2 + c * y3) / (a + b + c);
            Point pp = new Point(xH, yH);
            //计算得到三角形的内切圆的半径
            //根据圆心点到其中一条边的距离即内切圆半径。
            Line AB = new Line(PointA, PointB);
            // The radius is the distance from the incenter to line AB; in the example above it is
            // 1.
            double radius = AB.GetDistance(pp);
            return new Circle(pp, radius);
        }
    }
}
