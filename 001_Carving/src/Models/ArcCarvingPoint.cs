/*
 * A point reached along an arc, carrying radius, large-arc flag and direction. It defaults to
 * clockwise, cannot start a path, and Copy keeps every arc field.
 */
namespace norlenex.Print.Carving.Models
{
	public class ArcCarvingPoint : CarvingPoint
	{
		public ArcCarvingPoint()
		{
			this.IsClockDirection = true;
		}

		public override bool CanBeFirstPoint
		{
			get
			{
				return false;
			}
		}

		public double Raidus { get; set; }
		public bool IsLargeArc { get; set; }
		public bool IsClockDirection { get; set; }

		public override CarvingPoint Copy()
		{
			return new ArcCarvingPoint()
			{ X = this.X, Y = this.Y, Raidus = this.Raidus, IsLargeArc = this.IsLargeArc, IsClockDirection = this.IsClockDirection };
		}
	}
}
