/*
 * Angle helpers that work in radians for points and vectors.
 */
using Avalonia;
using System;

namespace dormerel.Print.Geometrys
{
    public static class VectorAngleHelper
    {
        public static double GetAngle(Point start, Point end)
        {
            Vector m = end - start;
            // Gives the direction of start→end measured from the positive X axis, between -π and
            // π.
            return Math.Atan2(m.Y, m.X);
        }

        public static double GetAngle(Point A, Point B, Point C)
        {
            Vector m = A - B;
            Vector n = C - B;
            // Gives the angle at vertex B between the rays to A and to C.
            return AngleBetween(m, n);
        }

        /// <summary>
        /// 计算两个向量之间的夹角
        /// </summary>
        /// <param name="vector1"></param>
        /// <param name="vector2"></param>
        /// <returns></returns>
        public static double AngleBetween(Vector vector1, Vector vector2)
        {
            double length1 = vector1.Length;
            double length2 = vector2.Length;
            if (length1 == 0 || length2 == 0)
            {
                return 0;
            }
            double cos = (vector1.X * vector2.X + vector1.Y * vector2.Y) / (length1 * length2);
            // 限制余弦范围
            cos = Math.Clamp(cos, -1.0, 1.0);
            // Acos gives an unsigned angle from 0 to π. The clamp stops rounding error from
            // pushing cos past ±1, which would give NaN. Zero-length input returns 0. Example:
            // (1,0) and (0,1) give π/2.
            return Math.Acos(cos);
        }
    }
}
