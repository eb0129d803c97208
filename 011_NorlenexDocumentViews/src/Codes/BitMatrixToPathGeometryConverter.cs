/*
 * Converts a grid of set and unset cells into an Avalonia PathGeometry made of filled rectangles,
 * merging neighbouring set cells so that one figure can cover many of them. Each ToPathGeometry
 * overload first builds a map from one coordinate to the list of set positions along the other. It
 * then repeatedly takes the first remaining position, grows a rectangle downward and then
 * rightward, removes its cells from the map, and emits one closed figure through GetPathFigure.
 * GetEdge does the downward growth, and PointWidth scales grid units to geometry units. The bool[]
 * overload expands a one-dimensional bar pattern into a square byte grid and reuses the byte[,]
 * path.
 */
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using ZXing.Common;

namespace Codes
{
    public class BitMatrixToPathGeometryConverter
    {
        /// <summary>
        /// Sets the default of 10 units per cell, so a cell at grid (2,3) starts at (20,30) in the
        /// geometry.
        /// </summary>
        public BitMatrixToPathGeometryConverter()
        {
            //默认的比率
            this.PointWidth = 10;
        }
        /// <summary>
        /// 位矩阵中，单个点的宽度（该宽度已经包含了放缩比率）
        /// </summary>
        public double PointWidth { get; set; }


        /// <summary>
        /// 将ZXing生成的二维码信息，转换为Path几何对象
        /// </summary>
        /// <param name="matrix">二维码数据</param>
        /// <returns>几何对象</returns>
        public PathGeometry ToPathGeometry(BitMatrix matrix)
        {
            PathGeometry pathGeometry = new PathGeometry();
            // Keys are column indexes x and values are the set row indexes y, added in ascending
            // order, so First() on a list is that column's topmost remaining cell.
            Dictionary<int, List<int>> matrixMap = new Dictionary<int, List<int>>(matrix.Width);
            for (int x = 0; x < matrix.Width; x++)
            {
                // Every column gets an entry, even an empty one; empty entries are dropped by the
                // Remove after the inner loop finds nothing.
                matrixMap[x] = new List<int>(matrix.Height);
                for (int y = 0; y < matrix.Height; y++)
                {
                    if (matrix[x, y])
                    {
                        matrixMap[x].Add(y);
                    }
                }
            }
            while (matrixMap.Count > 0)
            {
                // The inner loop works on this list directly. It ends when the list is empty,
                // whether its cells were consumed by rectangles or the column was removed from the
                // map after being emptied.
                var headPair = matrixMap.First();
                while (headPair.Value.Count > 0)
                {
                    Point firstPoint = new Point(headPair.Key, headPair.Value.First());
                    // edge is the bottom of the unbroken vertical run that starts at firstPoint,
                    // and it fixes the rectangle's height.
                    Point edge = GetEdge(matrixMap, firstPoint, 0, 1);
                    Point lastPoint = firstPoint;
                    Point nextPoint = new Point(lastPoint.X + 1, lastPoint.Y);
                    // Grows right one column at a time while the next column has a set cell at the
                    // same top row and its downward run reaches at least edge.Y, so every column
                    // taken is filled from top to bottom. Example: column 0 has rows 0–2, column 1
                    // rows 0–3, column 2 rows 0–1. From (0,0) edge.Y is 2; column 1 reaches 3 and
                    // is taken, column 2 reaches only 1 and stops growth, giving columns 0–1 by
                    // rows 0–2.
                    while (matrixMap.ContainsKey((int)nextPoint.X) && matrixMap[(int)nextPoint.X].Contains((int)nextPoint.Y))
                    {
                        Point nextPointEdge = GetEdge(matrixMap, nextPoint, 0, 1);
                        if (nextPointEdge.Y >= edge.Y)
                        {
                            lastPoint = nextPoint;
                            nextPoint = new Point(lastPoint.X + 1, lastPoint.Y);
                        }
                        else
                        {
                            break;
                        }
                    }
                    int left = (int)firstPoint.X;
                    int top = (int)firstPoint.Y;
                    int right = (int)lastPoint.X;
                    int bottom = (int)edge.Y;
                    // Removes the rectangle's cells. In the example, column 0 becomes empty and
                    // its key is dropped, while column 1 keeps only row 3 for a later rectangle.
                    for (int x = left; x <= right; x++)
                    {
                        for (int y = top; y <= bottom; y++)
                        {
                            matrixMap[x].Remove(y);
                        }
                        if (matrixMap[x].Count == 0)
                        {
                            matrixMap.Remove(x);
                        }
                    }
                    pathGeometry.Figures.Add(GetPathFigure(left, right, top, bottom));
                }
                // Also drops columns that never had set cells; Remove on a key that is already
                // gone has no effect.
                matrixMap.Remove(headPair.Key);
            }
            // 防止条形码这种隔得太远的，不能连接在一起
            return PathGeometry.Parse(pathGeometry.ToString());
        }
        /// <summary>
        /// 将二维数据数据，转换为Path几何对象
        /// </summary>
        /// <param name="matrix">二维码数据</param>
        /// <returns>几何对象</returns>
        public PathGeometry ToPathGeometry(byte[,] matrix)
        {
            PathGeometry pathGeometry = new PathGeometry();
            Dictionary<int, List<int>> matrixMap = new Dictionary<int, List<int>>();
            int width = matrix.GetLength(0);   // 获取矩阵的宽度
            int height = matrix.GetLength(1);  // 获取矩阵的高度
            // Here keys are the array's second index and values its first index, so a set
            // matrix[i,j] becomes point (j,i): the second index is horizontal in the output. The
            // merge loop below is the same as in the BitMatrix overload.
            for (int y = 0; y < height; y++)
            {
                matrixMap[y] = new List<int>();

                for (int x = 0; x < width; x++)
                {
                    // Any nonzero byte counts as set.
                    if (matrix[x, y]!=0)
                    {
                        matrixMap[y].Add(x);
                    }
                }
            }
            while (matrixMap.Count > 0)
            {
                var headPair = matrixMap.First();
                while (headPair.Value.Count > 0)
                {
                    Point firstPoint = new Point(headPair.Key, headPair.Value.First());
                    Point edge = GetEdge(matrixMap, firstPoint, 0, 1);
                    Point lastPoint = firstPoint;
                    Point nextPoint = new Point(lastPoint.X + 1, lastPoint.Y);
                    while (matrixMap.ContainsKey((int)nextPoint.X) && matrixMap[(int)nextPoint.X].Contains((int)nextPoint.Y))
                    {
                        Point nextPointEdge = GetEdge(matrixMap, nextPoint, 0, 1);
                        if (nextPointEdge.Y >= edge.Y)
                        {
                            lastPoint = nextPoint;
                            nextPoint = new Point(lastPoint.X + 1, lastPoint.Y);
                        }
                        else
                        {
                            break;
                        }
                    }
                    int left = (int)firstPoint.X;
                    int top = (int)firstPoint.Y;
                    int right = (int)lastPoint.X;
                    int bottom = (int)edge.Y;
                    for (int x = left; x <= right; x++)
                    {
                        for (int y = top; y <= bottom; y++)
                        {
                            matrixMap[x].Remove(y);
                        }
                        if (matrixMap[x].Count == 0)
                        {
                            matrixMap.Remove(x);
                        }
                    }
                    pathGeometry.Figures.Add(GetPathFigure(left, right, top, bottom));
                }
                matrixMap.Remove(headPair.Key);
            }
            // 防止条形码这种隔得太远的，不能连接在一起
            return PathGeometry.Parse(pathGeometry.ToString());
        }
        /// <summary>
        /// 将二维数据数据，转换为Path几何对象
        /// </summary>
        /// <param name="flags">二维码数据</param>
        /// <returns>几何对象</returns>
        public PathGeometry ToPathGeometry(bool[] flags)
        {
            // Builds a square grid of side flags.Length in which every cell with second index y
            // copies flags[y]. Through the byte[,] overload, each true flag therefore becomes a
            // full-height vertical bar, and adjacent true flags merge into one wider bar. Example:
            // {true,false,true} with PointWidth 10 gives rectangles spanning x 0–10 and x 20–30,
            // both over y 0–30; an empty array gives no figures.
            byte[,] matrix=new byte[flags.Length, flags.Length];
            for (int y = 0; y < flags.Length; y++)
            {
                for (int x = 0; x < flags.Length; x++)
                {
                    matrix[x, y] = (byte)(flags[y] ? 1 : 0);
                }
            }
            return ToPathGeometry(matrix);
        }
        #region 私有方法
        /// <summary>
        /// Emits a closed four-corner figure. right and bottom are inclusive cell indexes, hence
        /// the +1. Example: left 0, right 1, top 0, bottom 2 with PointWidth 10 traces (0,0),
        /// (20,0), (20,30), (0,30).
        /// </summary>
        private PathFigure GetPathFigure(int left, int right, int top, int bottom)
        {
            PathFigure pathFigure = new PathFigure()
            {
                IsClosed = true,
                StartPoint = new Point(left * PointWidth, top * PointWidth)
            };
            pathFigure.Segments.Add(new LineSegment { Point = new Point((right + 1) * PointWidth, top * PointWidth) });
            pathFigure.Segments.Add(new LineSegment { Point = new Point((right + 1) * PointWidth, (bottom + 1) * PointWidth) });
            pathFigure.Segments.Add(new LineSegment { Point = new Point(left * PointWidth, (bottom + 1) * PointWidth) });
            return pathFigure;
        }
        // Extends the point in the direction specified by deltaX and deltaY as long as
        // (deltaX,deltaY) is in the shape's bitmap, then throws away the part out of the bitmap and returns it.
        private Point GetEdge(Dictionary<int, List<int>> matrix, Point point, int deltaX, int deltaY)
        {
            // Returns the input point unchanged when its neighbour in the step direction is not
            // set, and never checks the starting point itself. The callers here only pass (0,1),
            // so it always walks down a column, with a linear Contains scan at each step.
            Point nextPoint = new Point(point.X + deltaX, point.Y + deltaY);
            while (matrix.ContainsKey((int)nextPoint.X) && matrix[(int)nextPoint.X].Contains((int)nextPoint.Y))
            {
                point = nextPoint;
                nextPoint = new Point(point.X + deltaX, point.Y + deltaY);
            }
            return point;
        }
        #endregion
    }
}
