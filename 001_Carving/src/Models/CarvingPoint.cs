/*
 * The base carving point is a plain X, Y position that may start a path. Rotate works on a Copy,
 * so subclasses keep their extra fields when turned, and GetDistance is plain Euclidean distance.
 */
using Avalonia;
using Geometrys;

namespace norlenex.Print.Carving.Models
{
	public class CarvingPoint
	{
		public double X { get; set; }
		public double Y { get; set; }

		public virtual bool CanBeFirstPoint
		{
			get
			{
				return true;
			}
		}

		public virtual CarvingPoint Copy()
		{
			return new CarvingPoint() { X = this.X, Y = this.Y };
		}

		public virtual CarvingPoint Rotate(double angle, Point center)
		{
			Point p = new Point(X, Y);
			Point p1 = PointUtil.Rotate(p, center, angle);

			// Copy is virtual, so rotating an arc or circle point gives back the same kind of
			// point.
			CarvingPoint cp = Copy();

			cp.X = p1.X;
			cp.Y = p1.Y;

			return cp;
		}


		public virtual double GetDistance(Point point)
		{
			Point p1 = new Point(this.X, this.Y);

			return ((Vector)(p1 - point)).Length;
		}
	}
}
