/*
 * Holds a carving job's size, rotation angle, offset and its paths, each path being a list of
 * carving points.
 */
using System.Collections.Generic;
using norlenex.Print.Carving.Models;

namespace norlenex.Print
{
	public class CarvingInfo
	{
		public double Width { get; set; }
		public double Height { get; set; }
		public double RotateAngle { get; set; }
		public double OffsetX { get; set; }
		public double OffsetY { get; set; }
		
		public List<List<CarvingPoint>> PathList { get; set; }
	}
}
