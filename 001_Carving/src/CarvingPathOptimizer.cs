/*
 * Orders carving paths greedily from a knife position. At each step it picks the remaining path
 * whose lowest point is nearest in Y to the knife, with X breaking ties. A closed path is rotated
 * to start at that point, and the path is reversed when IsCounterClockWise reports true. The knife
 * then moves to the path's last point before the next pick. The input list is copied before paths
 * are removed, but the paths in the result may be the caller's own list objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carving.Models;
using System.Windows;
using Geometrys;

namespace Carving
{
	public class CarvingPathOptimizer
	{
		public List<List<CarvingPoint>> Optimize(List<List<CarvingPoint>> pathList, Point knifePostion)
		{
			List<List<CarvingPoint>> returnList = new List<List<CarvingPoint>>();
			// Copying lets Remove below shrink only this working list, not the caller's.
			List<List<CarvingPoint>> dList = new List<List<CarvingPoint>>(pathList);

			while (dList.Count > 0)
			{
				PathInfo pathInfo = FindMinDistancePath(dList, knifePostion);
				dList.Remove(pathInfo.OriginalPath);

				List<CarvingPoint> path = pathInfo.GetOptimizedPath();

				// The square (0,0),(1,0),(1,1),(0,1) sums to 2 in IsCounterClockWise, so it is
				// reversed here.
				if (IsCounterClockWise(path))
				{
					path = Reverse(path);
				}

				returnList.Add(path);

				// For a closed path the last point sits at the start coordinates, so the knife
				// returns to where the path began.
				CarvingPoint point = path.Last();
				knifePostion = new Point(point.X, point.Y);
			}

			return returnList;
		}

		private PathInfo FindMinDistancePath(List<List<CarvingPoint>> pathList, Point knifePosition)
		{
			PathInfo result = null;

			foreach (var path in pathList)
			{
				PathInfo p = GetPathInfo(path, knifePosition);

				// DistanceY is compared first and DistanceX only on a tie. Because of <=, a full
				// tie makes the later path win. Both values are rounded to 4 decimals, so
				// near-equal gaps count as ties.
				if (result == null || p.DistanceY < result.DistanceY || (p.DistanceY == result.DistanceY && p.DistanceX <= result.DistanceX))
				{
					result = p;
				}
			}

			return result;
		}

		private PathInfo GetPathInfo(List<CarvingPoint> path, Point knifePosition)
		{
			PathInfo result = new PathInfo();
			result.OriginalPath = path;
			result.IsClosed = IsClosedPath(path);

			// Min throws on an empty sequence, so every path must hold at least one point.
			double minY = path.Min(p => p.Y);
			
			//这里范围值要放大，否则由于非绝对相等取重复问题，很多外围的点不能读到。
			minY = Math.Round(minY, 4);
			// Rounding both sides to 4 decimals lets Y values such as 10.00001 and 10.00004 both
			// count as lowest.
			List<CarvingPoint> pathMinList = path.Where(p => Math.Round(p.Y, 4) <= minY).ToList();
			
			//求出最近点
			double minDistance = double.MaxValue;

			CarvingPoint minDistanceCarvingPoint = null;

			foreach (CarvingPoint clip in pathMinList)
			{
				// For a CircleCarvingPoint this is the distance to its circle, not to the point
				// itself. Strict < keeps the first of equally near points.
				double distance = GetDistance(clip, knifePosition);
				if (distance < minDistance)
				{
					minDistanceCarvingPoint = clip;
					minDistance = distance;
				}
			}

			// Only the vertical gap and the horizontal gap are stored, not the straight-line
			// distance; FindMinDistancePath ranks by these.
			result.DistanceY = Math.Round( Math.Abs(knifePosition.Y - minDistanceCarvingPoint.Y),4);
			result.DistanceX = Math.Round(Math.Abs(knifePosition.X - minDistanceCarvingPoint.X), 4);

			result.MinDistancePart = new List<CarvingPoint>() { (minDistanceCarvingPoint) };

			return result;
		}

		private double GetDistance(CarvingPoint point, Point knifePosition)
		{
			return point.GetDistance(knifePosition);
		}

		private Point GetMinDistancePoint(CarvingPoint startPoint, CarvingPoint endPoint, Point knifePosition)
		{
			if (endPoint is CircleCarvingPoint)
			{
				return GetMinDistancePoint(endPoint as CircleCarvingPoint, knifePosition);
			}
			else if (endPoint is ArcCarvingPoint)
			{
				return new Point(endPoint.X, endPoint.Y);
			}
			else
			{
				Line line = new Line(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
				return line.GetFootPoint(knifePosition);
			}
		}

		private Point GetMinDistancePoint(CircleCarvingPoint circle, Point knifePosition)
		{
			Point p = new Point(circle.CenterX, circle.CenterY);
			Vector vector = knifePosition - p;		
			vector.Normalize();
			double radius = (new Point(circle.X, circle.Y) - p).Length;
			Point p1 = p + vector * radius;

			return p1;
		}

		private bool IsClosedPath(List<CarvingPoint> path)
		{
			CarvingPoint first = path.First();
			CarvingPoint last = path.Last();

			// Exact equality holds when the closing point was copied from the start point, as the
			// converter does.
			return first.X == last.X && first.Y == last.Y;
		}

		private bool IsCounterClockWise(List<CarvingPoint> path)
		{
			List<CarvingPoint> list = new List<CarvingPoint>(path);
			if (IsClosedPath(path))
			{
				// This removes the repeated start point; the modulo index below closes the ring
				// from the last point back to the first.
				list.RemoveAt(0);
			}

			double value = 0;

			for (int i = 0; i < list.Count; i++)
			{
				CarvingPoint p1 = list[i];
				CarvingPoint p2 = list[(i + 1) % list.Count];

				value += ((p1.X - p2.X) * (p1.Y + p2.Y));
			}

			return value > 0;
		}

		private List<CarvingPoint> Reverse(List<CarvingPoint> path)
		{
			List<CarvingPoint> result = new List<CarvingPoint>();

			for (int i = 0; i < path.Count; i++)
			{
				// A curve point holds the curve ending at it, so walked back that curve ends at the
				// point before it and turns the other way; the new first point is a plain one.
				CarvingPoint point = i == 0 ? new CarvingPoint() : path[path.Count - i].Copy();
				// Example: [A, B, C-arc] becomes a plain point at C, then a copy of C-arc placed
				// at B with its direction flipped, then a copy of B placed at A.
				point.X = path[path.Count - i - 1].X;
				point.Y = path[path.Count - i - 1].Y;
				if (point is ArcCarvingPoint arc) arc.IsClockDirection = !arc.IsClockDirection;
				if (point is CircleCarvingPoint circle) circle.IsClockDirection = !circle.IsClockDirection;
				result.Add(point);
			}

			return result;
		}

		internal class PathInfo
		{
			/// <summary>
			/// The list object found in the working list; Optimize removes the path by this
			/// reference.
			/// </summary>
			public List<CarvingPoint> OriginalPath { get; set; }
			/// <summary>
			/// Holds exactly one point, the nearest lowest point chosen in GetPathInfo.
			/// </summary>
			public List<CarvingPoint> MinDistancePart { get; set; }

			public bool IsClosed { get; set; }
			public double DistanceY { get; set; }
			public double DistanceX { get; set; }

			/// <summary>
			/// Rotates the point list of a closed path so the chosen lowest point comes first, keeping
			/// the original order around the ring; an open path keeps its order.
			/// </summary>
			public List<CarvingPoint> GetOptimizedPath()
			{
				CarvingPoint firstMinDistancePoint = MinDistancePart.First();

				// == compares references here, so the start is kept only when the chosen point is
				// the very first object.
				if (!IsClosed || firstMinDistancePoint == OriginalPath.First())
					return OriginalPath;

				List<CarvingPoint> newPath = new List<CarvingPoint>();
				List<CarvingPoint> list = new List<CarvingPoint>(OriginalPath);

				if (IsClosed)
				{
					// Removes the repeated start point; the closing point at the end of the list
					// remains.
					list.Remove(list.First());
				}

				bool isStart = false;

				List<CarvingPoint> p1 = new List<CarvingPoint>();
				List<CarvingPoint> pWillBeEnd = new List<CarvingPoint>();

				// This splits the ring at the chosen point. For example, [A,B,C,D,A] with C chosen
				// becomes [C,D,A,B], and the block below then appends a plain C, giving
				// [C,D,A,B,C].
				foreach (CarvingPoint p in list)
				{
					if (!isStart)
						isStart = p == firstMinDistancePoint;

					if (isStart)
					{
						p1.Add(p);
					}
					else
					{
						pWillBeEnd.Add(p);
					}
				}

				newPath.AddRange(p1);
				newPath.AddRange(pWillBeEnd);

				// An arc or circle point cannot start a path. It is replaced at the front by a
				// plain point at the same spot and moved to the end, so its curve is cut last.
				if (!firstMinDistancePoint.CanBeFirstPoint)
				{
					newPath.RemoveAt(0);
					newPath.Insert(0, new CarvingPoint() { X = firstMinDistancePoint.X, Y = firstMinDistancePoint.Y });

					newPath.Add(firstMinDistancePoint);
				}
				else if (IsClosed)
				{
					newPath.Add(new CarvingPoint() { X = firstMinDistancePoint.X, Y = firstMinDistancePoint.Y });
				}
				return newPath;
			}
		}
	}
}
