/*
 * Converts a grid of set modules into a frozen WPF PathGeometry made of axis-aligned rectangles,
 * scaling each cell by PointWidth. Each input form (a ZXing BitMatrix, a byte array or a row of
 * flags) first becomes a dictionary from column to its set row indices. A greedy loop then starts
 * at the top cell of the first remaining column and grows a rectangle down its run. It grows right
 * across columns whose run from that row reaches as deep, removes those cells and emits one
 * figure, repeating until the dictionary is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZXing.Common;
using System.Drawing;
using System.Windows.Media;

namespace Codes
{
    public class BitMatrixToPathGeometryConverter
    {
        public BitMatrixToPathGeometryConverter()
            : base()
        {
            // Each matrix cell becomes a 10 by 10 unit square unless PointWidth is changed before
            // conversion.
            PointWidth = 10;
        }

        #region properties

        public double PointWidth { get; set; }

        #endregion

        public PathGeometry ToPathGeometry(BitMatrix matrix)
        {
            PathGeometry path = new PathGeometry();

            // Maps each x to its set y values in ascending order; Point here is
            // System.Drawing.Point with integer coordinates, used as grid cells.
            Dictionary<int, List<int>> dict = new Dictionary<int, List<int>>();
            for (int i = 0; i < matrix.Width; i++)
            {
                dict[i] = new List<int>();
                for (int j = 0; j < matrix.Height; j++)
                {
                    if (matrix[i, j])
                    {
                        dict[i].Add(j);
                    }
                }
            }

            while (dict.Count > 0)
            {
                //startPoint
                KeyValuePair<int, List<int>> startX = dict.First();
                while (startX.Value.Count > 0)
                {
                    // The list stays sorted and only shrinks, so First() is the topmost remaining
                    // set cell in this column.
                    Point startPoint = new Point(startX.Key, startX.Value.First());

                    // Despite its name, leftTop is the lowest cell of the unbroken run below
                    // startPoint; its Y becomes the rectangle's bottom.
                    Point leftTop = GetEdge(dict, startPoint, 0, 1);

                    Point rightBottom = startPoint;
                    Point tempRightBottom = new Point(rightBottom.X + 1, rightBottom.Y);
                    // A column joins only if it has the start row set and its run from there
                    // reaches at least as far down; cells of a longer run below bottom stay for a
                    // later rectangle.
                    while (dict.ContainsKey(tempRightBottom.X) && dict[tempRightBottom.X].Contains(tempRightBottom.Y))
                    {
                        if (GetEdge(dict, tempRightBottom, 0, 1).Y >= leftTop.Y)
                        {
                            rightBottom = tempRightBottom;
                            tempRightBottom = new Point(rightBottom.X + 1, rightBottom.Y);
                        }
                        else
                        {
                            break;
                        }
                    }


                    #region 清除已经创建的结果
                    int left = startPoint.X;
                    int top = startPoint.Y;
                    int right = rightBottom.X;
                    int bottom = leftTop.Y;

                    // Removing the covered cells is what ends the loops: startX.Value is the same
                    // list, so it empties as its column is consumed, and emptied columns leave the
                    // dictionary.
                    for (int x = left; x <= right; x++)
                    {
                        for (int y = top; y <= bottom; y++)
                        {
                            dict[x].Remove(y);
                        }
                        if (dict[x].Count == 0)
                        {
                            dict.Remove(x);
                        }
                    }
                    #endregion

                    path.Figures.Add(GetPathFigure(left, right, top, bottom));
                }
                // Drops the start column, including one that never had set cells; removing an
                // already removed key does nothing.
                dict.Remove(startX.Key);

            }

            // Freezing makes the geometry read-only, so callers cannot edit it and it can be
            // shared across threads.
            path.Freeze();
            return path;

        }

        /// <summary>
        /// Same greedy merge, but the dictionary key is the array's second index and the list holds
        /// first-index values, so the second dimension becomes X.
        /// </summary>
        public PathGeometry ToPathGeometry(byte[,] matrix)
        {
            PathGeometry path = new PathGeometry();

            Dictionary<int, List<int>> dict = new Dictionary<int, List<int>>();
            var w = matrix.GetLength(0);
            var h = matrix.GetLength(1);
            for (int i = 0; i < h; i++)
            {
                dict[i] = new List<int>();
                for (int j = 0; j < w; j++)
                {
                    if (matrix[j, i] != 0)
                    {
                        dict[i].Add(j);
                    }
                }
            }

            while (dict.Count > 0)
            {
                //startPoint
                KeyValuePair<int, List<int>> startX = dict.First();
                while (startX.Value.Count > 0)
                {
                    Point startPoint = new Point(startX.Key, startX.Value.First());

                    Point leftTop = GetEdge(dict, startPoint, 0, 1);

                    Point rightBottom = startPoint;
                    Point tempRightBottom = new Point(rightBottom.X + 1, rightBottom.Y);
                    while (dict.ContainsKey(tempRightBottom.X) && dict[tempRightBottom.X].Contains(tempRightBottom.Y))
                    {
                        if (GetEdge(dict, tempRightBottom, 0, 1).Y >= leftTop.Y)
                        {
                            rightBottom = tempRightBottom;
                            tempRightBottom = new Point(rightBottom.X + 1, rightBottom.Y);
                        }
                        else
                        {
                            break;
                        }
                    }


                    #region 清除已经创建的结果
                    int left = startPoint.X;
                    int top = startPoint.Y;
                    int right = rightBottom.X;
                    int bottom = leftTop.Y;

                    for (int x = left; x <= right; x++)
                    {
                        for (int y = top; y <= bottom; y++)
                        {
                            dict[x].Remove(y);
                        }
                        if (dict[x].Count == 0)
                        {
                            dict.Remove(x);
                        }
                    }
                    #endregion

                    path.Figures.Add(GetPathFigure(left, right, top, bottom));
                }
                dict.Remove(startX.Key);

            }

            path.Freeze();
            return path;
        }

        /// <summary>
        /// Builds an n-by-n array where every cell in slot i copies flags[i], so each true flag
        /// becomes a full-height column one module wide. For {true, false, true}, slots 0 and 2
        /// yield two 1-by-3 rectangles.
        /// </summary>
        public PathGeometry ToPathGeometry(bool[] flags)
        {
            var matrix = new byte[flags.Length, flags.Length];

            for (int i = 0; i < flags.Length; i++)
            {
                for (int j = 0; j < flags.Length; j++)
                {
                    matrix[j, i] = (byte)(flags[i] ? 1 : 0);
                }
            }
            return ToPathGeometry(matrix);
        }

        /// <summary>
        /// 获取指定像素点矩形的坐标集合
        /// </summary>
        /// <param name="left">左边</param>
        /// <param name="right">右边</param>
        /// <param name="top">顶部</param>
        /// <param name="bottom">底部</param>
        private PathFigure GetPathFigure(int left, int right, int top, int bottom)
        {

            // Cells are inclusive, so the far edges use right + 1 and bottom + 1: left 2, right 2,
            // top 0, bottom 4 with PointWidth 10 gives a box from (20, 0) to (30, 50).
            PathFigure item = new PathFigure() { IsClosed = true };

            item.StartPoint = new System.Windows.Point(left * PointWidth, top * PointWidth);

            item.Segments.Add(new LineSegment()
            {
                Point = new System.Windows.Point((right + 1) * PointWidth, top * PointWidth)
            });

            item.Segments.Add(new LineSegment()
            {
                Point = new System.Windows.Point((right + 1) * PointWidth, (bottom + 1) * PointWidth)
            });

            item.Segments.Add(new LineSegment()
            {
                Point = new System.Windows.Point(left * PointWidth, (bottom + 1) * PointWidth)
            });

            return item;
        }

        /// <summary>
        /// 获取指定点的边缘点坐标
        /// </summary>
        private Point GetEdge(Dictionary<int, List<int>> matrix, Point point, int deltaX, int deltaY)
        {
            // Steps by (deltaX, deltaY) while the next cell is set and returns the last set cell,
            // or the start point itself when its neighbour is clear.
            Point tempPoint = new Point(point.X + deltaX, point.Y + deltaY);
            while (matrix.ContainsKey(tempPoint.X) && matrix[tempPoint.X].Contains(tempPoint.Y))
            {
                point = tempPoint;
                tempPoint = new Point(point.X + deltaX, point.Y + deltaY);
            }
            return point;
        }




    }
}
