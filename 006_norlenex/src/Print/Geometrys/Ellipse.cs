/*
 * Samples points along the ellipse inscribed in a rectangle, using the ellipse's parametric form
 * around the rectangle's center.
 */
using System;
using System.Collections.Generic;
using Avalonia;

namespace Print.Geometrys
{
    public class Ellipse
    {
        public Ellipse(Rect rect)
        {
            Width = rect.Width;
            Height = rect.Height;
            Left = rect.Left;
            Top = rect.Top;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public double Left { get; private set; }

        public double Top { get; private set; }

        /// <summary>
        /// Walks the angle from 0 in equal steps of a full turn divided by pointCount, starting at
        /// the rightmost point; the full-turn point is not repeated. Example: pointCount 4 on a 10
        /// by 6 rectangle at (0,0) gives about (10,3), (5,6), (0,3) and (5,0). A fractional count
        /// rounds the number of points up, and 0 returns an empty list.
        /// </summary>
        public List<Point> GetPoints(double pointCount = 360)
        {
            List<Point> points = new List<Point>();
            //椭圆半轴
            double a = Width / 2;
            double b = Height / 2;
            //每个点之间的角度
            double angle = Math.PI * 2 / pointCount;
            double currAngle = 0;
            //圆心坐标
            double centerX = Left + Width / 2;
            double centerY = Top + Height / 2;
            for (int i = 0; i < pointCount; i++)
            {
                //椭圆的参数方程 x = a * cos θ  y = b * sin θ
                double x = a * Math.Cos(currAngle);
                double y = b * Math.Sin(currAngle);
                points.Add(new Point(centerX + x, centerY + y));

                currAngle += angle;
            }
            return points;
        }
    }
}
