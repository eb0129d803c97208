/*
 * Point math on Avalonia points. Rotate turns a point about a given center by degrees,
 * RotateRadians turns it about the origin by radians, and Scale multiplies coordinates about the
 * origin. Each method returns a new Point.
 */
using Avalonia;
using System;

namespace norlenex.Util
{
    public static class PointUtil
    {
        /// <summary>
        /// 通过角度旋转当前点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="center">旋转中心</param>
        /// <param name="angle">角度制</param>
        /// <returns></returns>
        public static Point Rotate(this Point point, Point center, double angle)
        {
            // Degrees become radians, for example 90 → π/2.
            var radians = Math.PI * angle / 180;
            // The standard rotation is applied with -radians. Trace: (1,0) about (0,0) by 90 gives
            // (0,-1). With Avalonia's Y axis pointing down, that is counterclockwise on screen.
            var X1 = (point.X - center.X) * Math.Cos(-radians) - (point.Y - center.Y) * Math.Sin(-radians) + center.X;
            var Y1 = (point.X - center.X) * Math.Sin(-radians) + (point.Y - center.Y) * Math.Cos(-radians) + center.Y;
            return new Point(X1, Y1);
        }

        /// <summary>
        /// 缩放当前点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static Point Scale(this Point point, double scale)
        {
            // Scaling is about the origin, not about any center.
            return new Point(point.X * scale, point.Y * scale);
        }
        public static Point Scale(this Point point, double scaleX, double scaleY)
        {
            return new Point(point.X * scaleX, point.Y * scaleY);
        }
        /// <summary>
        /// 将关于原点的点旋转以弧度为单位指定的量
        /// </summary>
        /// <param name="point"></param>
        /// <param name="angleInRadians"></param>
        public static Point RotateRadians(this Point point, double angleInRadians)
        {
            // No negation is applied here. (1,0) by π/2 gives (0,1), the opposite turn to Rotate
            // for the same angle.
            var cos = Math.Cos(angleInRadians);
            var sin = Math.Sin(angleInRadians);

            return new Point
            (
                (point.X * cos) - (point.Y * sin),
                (point.X * sin) + (point.Y * cos)
            );
        }
    }
}
