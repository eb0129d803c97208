/*
 * Rotates a rectangle about its own center and returns the axis-aligned box that holds the result.
 */
using Avalonia;
using System;

namespace Geometrys
{
    public static class RectUtil
    {
        public static Rect Rotate(this Rect rect, double angle)
        {
            // A rectangle with negative size is returned as is. Infinite or NaN sizes count as
            // zero only when finding the center.
            if (rect.Width < 0 || rect.Height < 0)
            {
                return rect;
            }

            double width = rect.Width;
            double height = rect.Height;

            if (double.IsInfinity(width) || double.IsNaN(width))
            {
                width = 0;
            }
            if (double.IsInfinity(height) || double.IsNaN(height))
            {
                height = 0;
            }

            double offsetX = rect.Left + width / 2;
            double offsetY = rect.Top + height / 2;
            double radians = -angle * 0.017453292519943295;
            double m11 = Math.Cos(radians);
            double m12 = Math.Sin(radians);
            double m21 = -Math.Sin(radians);
            double m22 = Math.Cos(radians);
            // m31 and m32 keep the center fixed under the rotation. So a 4 by 2 rectangle turned a
            // quarter turn yields a 2 by 4 box around the same center.
            double m31 = offsetX * (1 - Math.Cos(radians)) + offsetY * Math.Sin(radians);
            double m32 = offsetY * (1 - Math.Cos(radians)) - offsetX * Math.Sin(radians);
            Rect rctTarget = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
            rctTarget = rctTarget.TransformToAABB(new Matrix(m11, m12, m21, m22, m31, m32));
            return rctTarget;
        }
    }
}
