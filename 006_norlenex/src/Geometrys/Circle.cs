/*
 * Stores a circle both as center plus radius and as the top-left corner of its bounding square;
 * each constructor derives the other form. Example: center (5,5) with radius 2 gives Left 3 and
 * Top 3, and the second constructor maps those back to (5,5).
 */
using Avalonia;

namespace Geometrys
{
    /// <summary>
    /// 圆形
    /// </summary>
    public class Circle
    {
        public Circle(Point centerPoint, double radius)
        {
            this.CenterPoint = centerPoint;
            this.Radius = radius;
            this.Left = centerPoint.X - radius;
            this.Top = centerPoint.Y - radius;
        }

        public Circle(double left, double top, double radius)
        {
            this.Left = left;
            this.Top = top;
            this.Radius = radius;
            this.CenterPoint = new Point(left + radius, top + radius);
        }

        public double Radius { get; private set; }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public Point CenterPoint { get; private set; }
    }
}
