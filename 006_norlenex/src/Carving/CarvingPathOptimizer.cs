/*
 * Orders carving paths for the knife and sets their direction. Optimize asks FindMinDistancePath,
 * which scores each remaining path with GetPathInfo, for the path whose lowest-Y point is nearest
 * the knife. It rotates that path to start there with PathInfo.GetOptimizedPath, reverses it when
 * IsCounterClockWise is true, then moves the knife to the path's last point. That knife position
 * is the only state carried from one pick to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Geometrys;
using norlenex.Print.Carving.Models;

namespace Carving
{
    /// <summary>
    /// 刀切路径优化器
    /// 按刀切点走(点离刀近的先切)
    /// 所有路径都按顺时针走
    /// </summary>
    public class CarvingPathOptimizer
    {
        /// <summary>
        /// Copies the outer list, so the caller's list is not emptied. Each round removes one path,
        /// so the loop runs once per input path. Paths that are neither rotated nor reversed are
        /// returned as the same list objects. Every path must be non-empty.
        /// </summary>
        public List<List<CarvingPoint>> Optimize(List<List<CarvingPoint>> pathList, Point knifePostion)
        {
            List<List<CarvingPoint>> newPathList = new List<List<CarvingPoint>>();
            List<List<CarvingPoint>> pathList1 = new List<List<CarvingPoint>>(pathList);
            while (pathList1.Count > 0)
            {
                //路径里点的Y值最低
                PathInfo pathInfo1 = FindMinDistancePath(pathList1, knifePostion);
                pathList1.Remove(pathInfo1.OriginalPath);
                List<CarvingPoint> path1 = pathInfo1.GetOptimizedPath();

                // A closed path starts and ends on the same coordinates, so reversing it keeps the
                // chosen start. A reversed open path starts from its former end instead.
                if (IsCounterClockWise(path1))
                {
                    path1 = Reverse(path1);
                }

                newPathList.Add(path1);

                CarvingPoint lastPoint = path1.Last();
                knifePostion = new Point(lastPoint.X, lastPoint.Y);
            }
            return newPathList;
        }

        /// <summary>
        /// 寻找Y值最小里面X值最小的路径
        /// </summary>
        /// <param name="pathList"></param>
        /// <param name="knifePosition"></param>
        /// <returns></returns>
        private PathInfo FindMinDistancePath(List<List<CarvingPoint>> pathList, Point knifePosition)
        {
            PathInfo min = null;
            foreach (List<CarvingPoint> path in pathList)
            {
                PathInfo pathInfo1 = GetPathInfo(path, knifePosition);
                if (min == null)
                {
                    min = pathInfo1;
                    continue;
                }
                else
                {
                    // Ranks paths by their gaps to the knife, not by raw coordinates: the smaller
                    // vertical gap wins, then the smaller horizontal gap. Because of <=, a later
                    // path with equal gaps wins. Example: gaps (2, 5) then (2, 3) pick the second,
                    // and (1, 9) beats both.
                    if (pathInfo1.DistanceY < min.DistanceY
                        || pathInfo1.DistanceY == min.DistanceY && pathInfo1.DistanceX <= min.DistanceX)
                    {
                        min = pathInfo1;
                    }
                }
            }
            return min;
        }

        private PathInfo GetPathInfo(List<CarvingPoint> path, Point knifePosition)
        {
            PathInfo pathInfo = new PathInfo();
            pathInfo.OriginalPath = path;
            pathInfo.IsClosed = IsClosedPath(path);

            //路径段里，y值最小的点和(距离knifePosition)值最小的点
            CarvingPoint minPart1 = null;
            //原路径中点的最小Y值
            double minY = path.Min(p => p.Y);
            minY = Math.Round(minY, 4);
            //在Y值等于最小的里面找到离knifePosition最近的点
            List<CarvingPoint> ymin = path.Where(p => Math.Round(p.Y, 4) <= minY).ToList();
            //路径里离knifePosition距离最短的点
            double minDistance = double.MaxValue;
            foreach (CarvingPoint point in ymin)
            {
                double distance = GetDistance(point, knifePosition);
                if (distance < minDistance)
                {
                    minPart1 = point;
                    minDistance = distance;
                }
            }
            // The path is ranked by this lowest-Y point, not by its nearest point overall.
            pathInfo.DistanceY = Math.Round(Math.Abs(knifePosition.Y - minPart1.Y), 4);
            pathInfo.DistanceX = Math.Round(Math.Abs(knifePosition.X - minPart1.X), 4);
            pathInfo.MinDistancePart = new List<CarvingPoint>() { minPart1, };
            return pathInfo;
        }


        private double GetDistance(CarvingPoint point, Point knifePosition)
        {
            return point.GetDistance(knifePosition);
        }

        /// <summary>
        /// Finds the nearest point on the piece ending at endPoint. For a circle it is the spot
        /// facing the knife, and for an arc it is the arc's end. Otherwise it is the perpendicular
        /// foot on the whole line, which may fall outside the segment.
        /// </summary>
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
            Line line = new Line(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
            return line.GetFootPoint(knifePosition);
        }

        private Point GetMinDistancePoint(CircleCarvingPoint circle, Point knifePosition)
        {
            Point center = new Point(circle.CenterX, circle.CenterY);
            Vector normal = knifePosition - center;
            normal = normal.Normalize();
            // The radius is the distance from the center to the point's own X/Y. Example: center
            // (0,0), point (3,4) and knife (10,0) give radius 5, direction (1,0) and result (5,0).
            double radius = ((Vector)(new Point(circle.X, circle.Y) - center)).Length;
            //P(Q)=(O+n) * r
            return center + normal * radius;
        }

        #region 路径判断

        /// <summary>
        /// 是否封闭的路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool IsClosedPath(List<CarvingPoint> path)
        {
            CarvingPoint p1 = path.First();
            CarvingPoint p2 = path.Last();
            // Uses exact equality with no tolerance.
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        /// <summary>
        /// 是否逆时针
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool IsCounterClockWise(List<CarvingPoint> path)
        {
            List<CarvingPoint> path1 = new List<CarvingPoint>(path);
            if (IsClosedPath(path))
            {
                path1.RemoveAt(0);
            }

            double sum = 0;
            for (int i = 0; i < path1.Count; i++)
            {
                CarvingPoint current = path1[i];
                CarvingPoint next = path1[(i + 1) % path1.Count];
                // The sum over all edges, with the modulo joining the last point to the first,
                // equals twice the signed area. Example: (0,0), (1,0), (1,1), (0,1) sums to 2, so
                // the result is true; that order turns counterclockwise with Y pointing up.
                sum += (current.X - next.X) * (current.Y + next.Y);
            }
            return sum > 0;
        }

        /// <summary>
        /// 反转当前路径
        /// </summary>
        /// <param name="path"></param>
        private List<CarvingPoint> Reverse(List<CarvingPoint> path)
        {
            // Example: [P0, P1 arc, P2] becomes [plain at P2, copy of P2 at P1, copy of P1 at P0
            // with its direction flipped].
            List<CarvingPoint> newPath = new List<CarvingPoint>();
            for (int i = 0; i < path.Count; i++)
            {
                // A curve point holds the curve ending at it, so walked back that curve ends at the
                // point before it and turns the other way; the new first point is a plain one.
                CarvingPoint point = i == 0 ? new CarvingPoint() : path[path.Count - i].Copy();
                point.X = path[path.Count - i - 1].X;
                point.Y = path[path.Count - i - 1].Y;
                if (point is ArcCarvingPoint arc) arc.IsClockDirection = !arc.IsClockDirection;
                if (point is CircleCarvingPoint circle) circle.IsClockDirection = !circle.IsClockDirection;
                newPath.Add(point);
            }
            return newPath;
        }

        #endregion

        #region 刀切优化计算用的对象
        /// <summary>
        /// 路径相关信息
        /// </summary>
        internal class PathInfo
        {
            /// <summary>
            /// 原路径
            /// </summary>
            public List<CarvingPoint> OriginalPath { get; set; }

            /// <summary>
            /// Y值最小的一段
            /// </summary>
            public List<CarvingPoint> MinDistancePart { get; set; }

            /// <summary>
            /// 是否封闭
            /// </summary>
            public bool IsClosed { get; set; }

            /// <summary>
            /// 离刀头的Y值距离
            /// </summary>
            public double DistanceY { get; set; }

            /// <summary>
            /// 离刀头的X值距离
            /// </summary>
            public double DistanceX { get; set; }

            /// <summary>
            /// Open paths, and paths already starting at the chosen point, come back as
            /// OriginalPath unchanged. A closed path is rotated to begin at that point and to end
            /// back on it. Example: [A, B, C, D, A] with C chosen gives [C, D, A, B, C'], where C'
            /// is a plain copy.
            /// </summary>
            public List<CarvingPoint> GetOptimizedPath()
            {
                //可以为起点的点
                CarvingPoint firstPoint = MinDistancePart.First();
                //可以当作起点
                if (firstPoint == OriginalPath.First())
                {
                    return OriginalPath;
                }

                List<CarvingPoint> newPath = new List<CarvingPoint>();
                //路径副本
                List<CarvingPoint> copy = new List<CarvingPoint>(OriginalPath);
                if (IsClosed)
                {
                    //删除重复的点
                    copy.Remove(copy.First());
                }
                else
                {
                    return OriginalPath;
                }
                {
                    bool isFind = false;
                    //前一部分路径
                    List<CarvingPoint> prePath = new List<CarvingPoint>();
                    //后一半路径
                    List<CarvingPoint> aftePath = new List<CarvingPoint>();
                    // Points from the chosen one onward go to prePath and earlier ones to
                    // aftePath; joined, they rotate the loop. If the point is not found, all
                    // points land in aftePath and the order is kept.
                    foreach (CarvingPoint point in copy)
                    {
                        if (!isFind)
                        {
                            isFind = point == firstPoint;
                        }
                        if (isFind)
                        {
                            prePath.Add(point);
                        }
                        else
                        {
                            aftePath.Add(point);
                        }
                    }
                    newPath.AddRange(prePath);
                    newPath.AddRange(aftePath);
                }

                // A point that cannot start a cut, such as an arc corner, is split in two. A plain
                // copy opens the path and the original object, with its curve data, ends it.
                // Example: [C, D, A, B] becomes [C', D, A, B, C], so the curve into C is cut last.
                if (!firstPoint.CanBeFirstPoint)
                {
                    //这些点不能当作开始的点，例如弧线的角点
                    //都加一个点

                    //不需要的点
                    newPath.RemoveAt(0);
                    //firstPoint是原来的引用，加过了，所以重新开一个值任何对象
                    newPath.Insert(0, new CarvingPoint() { X = firstPoint.X, Y = firstPoint.Y });
                    //加round的边弧线的最后的点
                    newPath.Add(firstPoint);
                }
                else if (IsClosed)
                {
                    //从原点开始又走一遍原点
                    newPath.Add(new CarvingPoint() { X = firstPoint.X, Y = firstPoint.Y });
                }
                return newPath;
            }
        }
        #endregion
    }
}
