using Avalonia;
using System;

namespace Geometrys
{
    public static class PointUtil
    {
        /// <summary>
        /// Rotates the Point
        /// </summary>
        /// <param name="angle">The angle of rotation in degrees</param>
        /// <returns>A Point with the post transform coords</returns>
        public static Point Rotate(this Point point, Point center, double angle)
        {
            // angle is in degrees. The formula uses −theta, so a positive angle turns the opposite
            // way from VectorUtil.Rotate: (10,0) about (0,0) by 90 gives (0,−10).
            double theta = Math.PI * angle / 180;
            //圆的标准方程：(x-a)² + (y-b)² = r²
            //点pt在以圆心[a,b]半径为r的圆上，点pt绕着旋转角度theta后ptX[ptX,ptY]的坐标：
            //ptX = (pt[0] - a) * cos(curT) - (ptc[1] - b) * sin(curT) + a;
            //ptY = (pt[0] - a) * sin(curT) + (ptc[1] - b) * cos(curT) + b;
            //公式1
            double newX = ((point.X - center.X) * Math.Cos(-theta)) - ((point.Y - center.Y) * Math.Sin(-theta)) + center.X;
            double newY = ((point.X - center.X) * Math.Sin(-theta)) + ((point.Y - center.Y) * Math.Cos(-theta)) + center.Y;
            return new Point(newX, newY);
        }

        /// <summary>
        /// 缩放等比缩放
        /// </summary>
        /// <param name="point"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static Point Scale(this Point point, double scale)
        {
            // Scales about the origin, not about any centre, so points away from (0,0) also move.
            return new Point(point.X * scale, point.Y * scale);
        }

        /// <summary>
        /// 非等比缩放
        /// </summary>
        /// <param name="point"></param>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        /// <returns></returns>
        public static Point Scale(this Point point, double scaleX, double scaleY)
        {
            // Example: (2,3) with scaleX 2 and scaleY 0.5 gives (4,1.5).
            return new Point(point.X * scaleX, point.Y * scaleY);
        }
    }
}
