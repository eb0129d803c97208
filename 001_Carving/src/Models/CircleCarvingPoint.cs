/*
 * A point reached by moving along a circle about CenterX, CenterY in a given direction. Like an
 * arc point, it cannot start a path. Rotate turns both the point and the centre. GetDistance
 * measures how far a position lies from the circle, not from the point.
 */
using System;
using Avalonia;
using Geometrys;

namespace norlenex.Print.Carving.Models
{
	public class CircleCarvingPoint : CarvingPoint
	{
		public double CenterX { get; set; }
		public double CenterY { get; set; }
		public bool IsClockDirection { get; set; }

		public override bool CanBeFirstPoint
		{
			get
			{
				return false;
			}
		}

		public override CarvingPoint Copy()
		{
			return new CircleCarvingPoint() { CenterX = this.CenterX, CenterY = this.CenterY, X = this.X, Y = this.Y, IsClockDirection = this.IsClockDirection };
		}

		public override CarvingPoint Rotate(double angle, Point center)
		{
			// base.Rotate builds its result through the overridden Copy, so the object really is a
			// CircleCarvingPoint and the cast succeeds.
			CircleCarvingPoint p = base.Rotate(angle, center) as CircleCarvingPoint;

			Point point = new Point(CenterX, CenterY);
			// The centre turns about the same given centre the point itself turns
			// about.
			point = PointUtil.Rotate(point, center, angle);

			p.CenterX = point.X;
			p.CenterY = point.Y;

			return p;
		}

		public override double GetDistance(Point point)
		{
			Point center = new Point(this.CenterX, this.CenterY);
			double r1 = ((Vector)(point - center)).Length;
			double r2 = ((Vector)(new Point(X, Y) - center)).Length;

			// Example: centre (0,0) and point (3,4) give radius 5; a position at (0,10) has r1 =
			// 10, so the distance is |10 − 5| = 5.
			return Math.Abs(r1 - r2);
		}
	}
}
