using Avalonia;
using System;

namespace Geometrys
{
    public static class VectorUtil
    {
        /// <summary>
        /// angle is in degrees and turns the standard way: (10,0) by 90 gives (0,10), the opposite
        /// of PointUtil.Rotate.
        /// </summary>
        public static Vector Rotate(this Vector v, double angle)
        {
            double theta = Math.PI * angle / 180;
            //公式2
            //ptX = (pt[0] - a) * cos(curT) - (ptc[1] - b) * sin(curT);
            //ptY = (pt[0] - a) * sin(curT) + (ptc[1] - b) * cos(curT);
            double newX = ((v.X) * Math.Cos(theta)) - ((v.Y) * Math.Sin(theta));
            double newY = ((v.X) * Math.Sin(theta)) + ((v.Y) * Math.Cos(theta));
            return new Vector(newX, newY);
        }
    }
}
