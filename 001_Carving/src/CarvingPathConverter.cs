/*
 * Turns Avalonia geometries into lists of carving points. A path geometry is flattened into
 * straight segments and gives one point list per figure, and an ellipse is sampled into one closed
 * ring. Any other geometry gives an empty list. Every point goes through ToCarvingPoint, which
 * rotates it about the centre of the Width × Height box and then shifts it by Left and Top. Closed
 * shapes repeat their first point at the end, which is how CarvingPathOptimizer recognises them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlenex.Print.Carving.Models;
using Avalonia;
using Avalonia.Media;
using norlenex.util;
using Print.Geometrys;

namespace norlenex.Print.Carving
{
	public class CarvingPathConverter
	{
		public CarvingPathConverter(double left, double top, double width, double height, double rotateAngle)
		{
			this.Left = left;
			this.Top = top;
			this.Width = width;
			this.Height = height;
			this.RotateAngle = rotateAngle;

			DefaultCircleRadius = 20;
		}

		public double Left { get; private set; }
		public double Top { get; private set; }
		public double Width { get; private set; }
		public double Height { get; private set; }
		public double RotateAngle { get; private set; }
		
		public List<List<CarvingPoint>> ToCarvingPaths(Geometry geometry)
		{
			List<List<CarvingPoint>> list = new List<List<CarvingPoint>>();
			
			if(geometry is PathGeometry)
			{
				return ToCarvingPaths(geometry as PathGeometry);
			}
			else if(geometry is EllipseGeometry)
			{
				return ToCarvingPaths(geometry as EllipseGeometry);
			}

			return list;
		}

		public List<List<CarvingPoint>> ToCarvingPaths(PathGeometry pathGeometry)
		{
			// A 0.1 absolute tolerance replaces curves with straight pieces, which is why the loop
			// below reads only line and polyline segments; any other segment kind adds no points.
			pathGeometry = pathGeometry.GetFlattenedPathGeometry(0.1, ToleranceType.Absolute);

			List<List<CarvingPoint>> list = new List<List<CarvingPoint>>();

			foreach (PathFigure f in pathGeometry.Figures)
			{
				List<CarvingPoint> subList = new List<CarvingPoint>();

				subList.Add(ToCarvingPoint(f.StartPoint));

				// The list is added before it is filled; it is the same object, so points added
				// below still appear in the result.
				list.Add(subList);

				foreach (PathSegment seg in f.Segments)
				{
					if (seg is LineSegment)
					{
						LineSegment lineSeg = seg as LineSegment;
						subList.Add(ToCarvingPoint(lineSeg.Point));
					}
					else if (seg is PolyLineSegment)
					{
						PolyLineSegment polyLineSegment = seg as PolyLineSegment;

						foreach (Point p in polyLineSegment.Points)
						{
							subList.Add(ToCarvingPoint(p));
						}
					}
					else
					{
					}
				}
				
				// Repeating the start point makes first and last coordinates exactly equal, which
				// IsClosedPath in the optimizer tests for.
				if (f.IsClosed)
				{
					subList.Add(ToCarvingPoint(f.StartPoint));
				}
			}

			return list;
		}

		public double DefaultCircleRadius { get; set; }

		public List<List<CarvingPoint>> ToCarvingPaths(EllipseGeometry ellipseGeometry)
		{
			List<List<CarvingPoint>> list = new List<List<CarvingPoint>>();

			// An ellipse given by its bounds keeps them in Rect and leaves Center and the radii at zero.
			Rect rect = ellipseGeometry.Rect != default ? ellipseGeometry.Rect : new Rect(ellipseGeometry.Center.X - ellipseGeometry.RadiusX, ellipseGeometry.Center.Y - ellipseGeometry.RadiusY, ellipseGeometry.RadiusX * 2, ellipseGeometry.RadiusY * 2);
			Ellipse ellipse = new Ellipse(rect);
			// The sample count is a perimeter estimate, 2π·(H/2) + 4·(W/2 − H/2), divided by a 0.5
			// step. For W=100, H=40 this is 125.66 + 120 = 245.66, /0.5 = 491.3, which rounds up
			// to 492.
			int parts = (int)Math.Ceiling((Math.PI * 2 * ellipse.Height / 2 + 4 * (ellipse.Width / 2 - ellipse.Height / 2)) / 0.5);

			// Small ellipses get at least 60 samples. For example, W=H=8 gives 2π·4/0.5 ≈ 50.3 →
			// 51, which is raised to 60.
			if (parts < 60)
				parts = 60;

			List<Point> points = ellipse.GetPoints(parts);
			// Appending the first sample again closes the ring.
			points.Add(points.First());

			List<CarvingPoint> subList = new List<CarvingPoint>();

			foreach (Point p in points)
			{
				subList.Add(ToCarvingPoint(p));
			}

			list.Add(subList);

			return list;
		}

		public CarvingPoint ToCarvingPoint(Point point)
		{
			return ToCarvingPoint(this.Left, this.Top, this.Width, this.Height, RotateAngle, point);
		}

		public static CarvingPoint ToCarvingPoint(double left, double top, double width, double height, double angle, Point point)
		{
			// C# % keeps the sign, so 450 becomes 90, −90 stays −90, and any multiple of 360
			// becomes 0 and skips rotation.
			angle = angle % 360;

			if (angle != 0)
			{
				// The centre is in local box coordinates, so rotation happens before the Left/Top
				// shift is added.
				Point center = new Point(width / 2, height / 2);
				point = Geometrys.PointUtil.Rotate(point, center, angle);
			}

			CarvingPoint cp = new CarvingPoint()
			{
				X = point.X + left,
				Y = point.Y + top,
			};

			return cp;
		}
	}
}
