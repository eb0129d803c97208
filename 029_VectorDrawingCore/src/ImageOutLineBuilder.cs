/*
 * Traces the outlines of one colour region in a bitmap. GetOutLines flood-fills from a start pixel
 * into a binary mask, accepting pixels that pass CheckColor with Tolerance against the start
 * pixel's colour, and records the mask's bounding rectangle. It then keeps finding the first set
 * pixel in row order and walks the boundary along pixel corners to collect the contour's corner
 * vertices. It then inverts the mask inside that polygon using scan lines from GetScans, so the
 * traced region disappears and the pixels it encloses become set and are traced next. Every
 * contour except the frame of the whole image is returned as a list of WPF points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Geometrys;

namespace VectorDrawing.Core
{
    public class ImageOutLineBuilder
    {
        /// <summary>
        /// Per-channel colour tolerance for CheckColor; with 64 the squared-sum limit is 4 × 64 ×
        /// 64 = 16384.
        /// </summary>
        const int DefaultTolerance = 64;
        const double DefaultMinFootPointDitance = 0.0001;
        IImageData _imageData;


        public ImageOutLineBuilder(Bitmap image)
        {
            Tolerance = DefaultTolerance;
            MinFootPointDitance = DefaultMinFootPointDitance;

            // The bitmap is wrapped once here; every later pixel read goes through this
            // IImageData.
            _imageData = ImageFactory.GetImageData(image);
        }

        ~ImageOutLineBuilder()
        {
            _imageData = null;
        }

        public IImageData GetImageData()
        {
            return _imageData;
        }
 
        /// <summary>
        /// Passed to CheckColor by GetOutLines; a larger value lets the flood fill accept colours
        /// further from the start pixel's colour.
        /// </summary>
        public int Tolerance
        {
            get;
            set;
        }

        public double MinFootPointDitance
        {
            get;
            set;
        }

        /// <summary>
        /// Converts each traced vertex array to WPF points in the same order and keeps only
        /// contours with more than one point; no points are removed here.
        /// </summary>
        public List<List<System.Windows.Point>> GetOptimizatedLines(List<Point[]> lines)
        {
            List<List<System.Windows.Point>> copiedLines = new List<List<System.Windows.Point>>();

            foreach (Point[] line in lines)
            {
                List<System.Windows.Point> newLine = new List<System.Windows.Point>();
                List<System.Windows.Point> newOptimizatedLine = new List<System.Windows.Point>();
                foreach (Point point in line)
                {
                    System.Windows.Point newPoint = new System.Windows.Point(point.X, point.Y);
                    newLine.Add(newPoint);
                }
                if (newLine.Count > 1)
                {
                    copiedLines.Add(newLine);
                }
            }
            return copiedLines;
        }

        public List<List<System.Windows.Point>> GetOutLines(Point startPoint)
        {
            List<Point[]> lines = new List<Point[]>();
            Rectangle rect;

            IImageData imageData = GetImageData();
            IBinaryImage binaryImage = GetBinaryImage(imageData, startPoint, this.Tolerance, out rect);
            // When the mask reports IsEmpty, the still empty lines list is converted and returned,
            // so the result is an empty list.
            if (binaryImage.IsEmpty) return GetOptimizatedLines(lines);

            // wpt is not reset between contours, so each search resumes at the pixel where the
            // previous contour started.
            Point wpt = rect.Location;//upper left

            List<Point> points = new List<Point>();
            int iteration = 0;
            while (true)
            {
                bool find = false;
                // Row-major search inside rect: when a row is exhausted, X goes back to rect.Left
                // for the next row.
                for (; wpt.Y < rect.Bottom; wpt.Y++, wpt.X = rect.Left)
                {
                    for (; wpt.X < rect.Right; wpt.X++)
                    {
                        if (binaryImage[wpt])
                        {
                            find = true;
                            break;
                        }
                    }
                    if (find) break;
                }

                // No set pixel remains in the rectangle, so every contour has been traced.
                if (!find) break;

                points.Clear();
                // Contour points are pixel corners, not pixel centres: p2 is the top-left corner
                // of the found pixel, and p1 one unit below it makes the starting direction p2 −
                // p1 = (0, −1), upward.
                Point p1 = new Point(wpt.X, wpt.Y + 1);
                Point p2 = new Point(wpt.X, wpt.Y); 
                Point p3 = p2;  
                Point e1 = Point.Empty;
                Point e2 = Point.Empty;

                while (true)
                {
                    // With direction d = p2 − p1, e1 is the pixel ahead and to the left of corner
                    // p2, and e2 the pixel ahead and to the right. For d = (0, −1) at corner (x,
                    // y), integer division gives e1 = (x − 1, y − 1) and e2 = (x, y − 1).
                    e1.X = (p2.X - p1.X + (p2.Y - p1.Y) + 2) / 2 + p2.X - 1;
                    e1.Y = (p2.Y - p1.Y - (p2.X - p1.X) + 2) / 2 + p2.Y - 1;
                    e2.X = (p2.X - p1.X - (p2.Y - p1.Y) + 2) / 2 + p2.X - 1;
                    e2.Y = (p2.Y - p1.Y + (p2.X - p1.X) + 2) / 2 + p2.Y - 1;
                  
                    // Ahead-left is set, so turn left: p3 = p2 + (dy, −dx). Pixels outside rect
                    // count as unset.
                    if (rect.Contains(e1) && binaryImage[e1])
                    {
                        p3.X += (p2.Y - p1.Y); p3.Y -= (p2.X - p1.X);
                    }
                    else if (rect.Contains(e2) && binaryImage[e2])
                    {
                        // Only ahead-right is set, so go straight on: p3 = p2 + d.
                        p3.X += (p2.X - p1.X); p3.Y += (p2.Y - p1.Y);
                    }
                    else
                    {
                        // Neither pixel ahead is set, so turn right: p3 = p2 + (−dy, dx). These
                        // three rules keep the set pixels on the right-hand side, so with Y
                        // growing downward the walk runs clockwise on screen.
                        p3.X -= (p2.Y - p1.Y); p3.Y += (p2.X - p1.X); 
                    }

                    // Only corners where the direction changes are kept, so a straight stretch of
                    // boundary adds just its ends. For a lone pixel at (3, 5) the walk keeps (3,
                    // 5), (4, 5), (4, 6) and (3, 6).
                    if (Math.Sign(p3.X - p2.X) != Math.Sign(p2.X - p1.X) ||
                        Math.Sign(p3.Y - p2.Y) != Math.Sign(p2.Y - p1.Y))
                    {
                        points.Add(p2);
                        iteration++;
                    }

                    p1 = p2;
                    p2 = p3;

                    // The walk ends when the next corner p3 is the start corner wpt again.
                    if (p3.X == wpt.X && p3.Y == wpt.Y) break;
                }

                Point[] vertices = points.ToArray();

                // Inverting the polygon's interior clears the traced region and sets the unset
                // pixels it enclosed. Later searches therefore find those enclosed areas as
                // regions of their own and add their outlines as separate contours.
                ScanLine[] scans = GetScans(vertices);
                foreach (ScanLine scan in scans)
                {
                    binaryImage.Invert(scan);
                }
                
                //not contain edge
                if(!IsEdge(vertices))
                    lines.Add(vertices);
            }

            return GetOptimizatedLines(lines);
        }

        private bool IsEdge(Point[] points)
        {
            // True only for a four-vertex contour whose corners are exactly (0, 0), (width, 0),
            // (0, height) and (width, height) in corner coordinates, which is the frame of the
            // whole image.
            if (points.Length == 4)
            {
                int width = _imageData.Width;
                int height = _imageData.Height;

                if (points.Contains(new Point(0, 0)) &&
                   points.Contains(new Point(0, height)) &&
                   points.Contains(new Point(width, 0))
                    && points.Contains(new Point(width, height)))
                {
                    return true;
                }
            }
            return false;
        }

        private static ScanLine[] GetScans(Point[] vertices)
        {
            return GetScans(vertices, 0, vertices.Length);
        }

        /// <summary>
        /// X values have 8 fractional bits: x holds X × 256 and dxdy the change of X per row × 256,
        /// so stepping an edge needs only integer addition. Contours traced by GetOutLines are
        /// axis-aligned, so their non-horizontal edges are vertical and dxdy is 0.
        /// </summary>
        private struct Edge
        {
            /// <summary>
            /// Minimal Y position of a shape's vertice
            /// </summary>
            public int miny;
            /// <summary>
            /// Maximal Y position of a shape's vertice
            /// </summary>
            public int maxy;
            /// <summary>
            /// Scaled X coordinate
            /// </summary>
            public int x;
            /// <summary>
            /// Scaled dX/dY value
            /// </summary>
            public int dxdy;
            /// <summary>
            /// Initializes a new <see cref="Edge"/> structure.
            /// </summary>
            /// <param name="miny">Minimal Y position</param> 
            /// <param name="maxy">Maximal Y position</param>
            /// <param name="x">Scaled X coordinate</param>
            /// <param name="dxdy">Scaled dX/dY value</param>
            public Edge(int miny, int maxy, int x, int dxdy)
            {
                this.miny = miny;
                this.maxy = maxy;
                this.x = x;
                this.dxdy = dxdy;
            }
        }

       
        // Функция для создания массива линий заполнения 
        private static ScanLine[] GetScans(Point[] vertices, int startIndex, int length)
        {
            // startIndex and length select a run of vertices treated as a closed polygon; the last
            // vertex of the run connects back to vertices[startIndex].
            if (length > vertices.Length - startIndex)
            {
                throw new ArgumentException("out of bounds: length > vertices.Length - startIndex");
            }

            // Polygon fill in two passes over an edge table sorted by top row. The first pass only
            // counts spans so the result array can be sized, and the second pass emits them. Each
            // edge covers rows miny to maxy − 1, and spans come from pairing the active edges
            // sorted by X (even–odd rule).
            int maxY = 0;
            Edge[] edges = new Edge[length];
            int edgeIndex = 0;
            for (int i = startIndex; i < startIndex + length; ++i)
            {
                Point vertice1 = vertices[i];
                Point vertice2 = vertices[(i + 1 - startIndex) % (length) + startIndex];
                if (vertice1.Y > vertice2.Y)
                {
                    Point swapPoint = vertice1;
                    vertice1 = vertice2;
                    vertice2 = swapPoint;
                }
                int dy = vertice2.Y - vertice1.Y;
                // Horizontal edges cross no scan line and are dropped, so edgeIndex can end below
                // length.
                if (dy != 0)
                {
                    edges[edgeIndex++] = new Edge(vertice1.Y, vertice2.Y, vertice1.X << 8, ((vertice2.X - vertice1.X) << 8) / dy);
                    maxY = Math.Max(maxY, vertice2.Y);
                }
            }
            // Сортируем этот массив по миниммальным у гранинцам
            for (int i = 0; i < edgeIndex - 1; ++i)
            {
                int minYIndex = i;
                for (int j = i + 1; j < edgeIndex; ++j)
                {
                    if (edges[j].miny < edges[minYIndex].miny) minYIndex = j;
                }
                if (minYIndex != i)
                {
                    Edge swap = edges[minYIndex];
                    edges[minYIndex] = edges[i];
                    edges[i] = swap;
                }
            }
            // Вычисляем заранее кол-во
            int edgeCount = 0;
            int activeEdgeStart = 0;
            int activeEdgeEnd = 0;
            // In the counting pass, activeEdgeStart..activeEdgeEnd is a window of the sorted edges
            // that may cross currentY. Each row adds half the window's edges whose maxy is above
            // currentY, one span per pair.
            int currentY = edges[0].miny;
            while ((activeEdgeEnd < edgeIndex - 1) && (edges[activeEdgeEnd + 1].miny == currentY))
            {
                activeEdgeEnd++;
            }
            while (currentY <= maxY)
            {
                while ((activeEdgeEnd < edgeIndex - 1) && (edges[activeEdgeEnd + 1].miny == currentY))
                {
                    activeEdgeEnd++;
                }
                int activeCount = 0;
                for (int i = activeEdgeStart; i <= activeEdgeEnd; ++i)
                {
                    if (edges[i].maxy > currentY) activeCount++;
                }
                edgeCount += activeCount / 2;
                currentY++;
                // Edges whose maxy is not above the new row leave the front of the window before
                // the next row is counted.
                while ((activeEdgeStart < edgeIndex - 1) && !(edges[activeEdgeStart].maxy > currentY))
                {
                    activeEdgeStart++;
                }
                if (activeEdgeStart > activeEdgeEnd) activeEdgeEnd = activeEdgeStart;
            }
            ScanLine[] lines = new ScanLine[edgeCount];
            // tempArray holds the indices of the edges crossing currentY; it is re-sorted by
            // current X on every row, and tempArrayIndex is its length.
            int[] tempArray = new int[edgeIndex];
            int tempArrayIndex = 0;
            currentY = edges[0].miny;
            int lineIndex = 0;
            while (currentY <= maxY)
            {
                for (int i = 0; i < edgeIndex; ++i)
                {
                    if (edges[i].miny == currentY)
                    {
                        tempArray[tempArrayIndex++] = i;
                    }
                }
                // Сортируем по х
                for (int i = 0; i < tempArrayIndex - 1; ++i)
                {
                    int minYIndex = i;
                    for (int j = i + 1; j < tempArrayIndex; ++j)
                    {
                        if (edges[tempArray[j]].x < edges[tempArray[minYIndex]].x)
                        {
                            // свопим индексы чтобы не делать миллион свопов
                            minYIndex = j;
                        }
                    }
                    if (minYIndex != i)
                    {
                        int swap = tempArray[minYIndex];
                        tempArray[minYIndex] = tempArray[i];
                        tempArray[i] = swap;
                    }
                }
                // create lines;
                for (int i = 0; i < tempArrayIndex; i += 2)
                {
                    Edge left = edges[tempArray[i]];
                    Edge right = edges[tempArray[i + 1]];
                    // Rounding the left X up and the right X down keeps a span to the pixel
                    // columns between the two edges. For edges at X 3 and 4 (768 and 1024 scaled),
                    // lf = 1023 >> 8 = 3 and ri = 4, so the ScanLine gets column 3, the current
                    // row and width 1.
                    int lf = (left.x + 255) >> 8;
                    int ri = (right.x) >> 8;
                    lines[lineIndex] = new ScanLine(lf, currentY, ri - lf);
                    lineIndex++;
                }
                currentY++;
                // Убираем из пула edges которые уже прошли свое время
                for (int i = 0; i < tempArrayIndex;)
                {
                    // An edge leaves once the new row reaches its maxy, so its bottom row is
                    // excluded. Later entries shift left, which keeps their order.
                    if (edges[tempArray[i]].maxy == currentY)
                    {
                        for (int j = i + 1; j < tempArrayIndex; ++j)
                        {
                            tempArray[j - 1] = tempArray[j];
                        }
                        tempArrayIndex--;
                    }
                    else i++;
                }
                // Edges still active move their X by the per-row step, ready for the next row.
                for (int i = 0; i < tempArrayIndex; ++i)
                {
                    edges[tempArray[i]].x += edges[tempArray[i]].dxdy;
                }
            }
            return lines;
        }

        private static IBinaryImage GetBinaryImage(IImageData imageData, Point startPoint, int tolerance, out Rectangle rect)
        {
            // Scan-line flood fill on a mask the size of the image. Each queued seed is grown left
            // and right along its row over unmarked pixels that pass CheckColor against the start
            // pixel's colour.
            IBinaryImage image = ImageFactory.GetBinaryImage(imageData.Width, imageData.Height);
            Queue<Point> pixels = new Queue<Point>(16);
            pixels.Enqueue(startPoint);
            Color color = imageData[startPoint];

            int minY = int.MaxValue;
            int maxY = int.MinValue;
            int minX = int.MaxValue;
            int maxX = int.MinValue;

            while (pixels.Count > 0)
            {
                Point currentPoint = pixels.Dequeue();
                int lx = currentPoint.X - 1;
                int rx = currentPoint.X;

                // The left walk starts at X − 1 and the right walk at X, so the seed itself is
                // taken by the right walk. Afterwards lx++ and rx-- turn the two stopping
                // positions into the inclusive span lx..rx.
                while (lx >= 0 && !image[lx, currentPoint.Y] && CheckColor(color, imageData[lx, currentPoint.Y], tolerance))
                {
                    image[lx, currentPoint.Y] = true;
                    lx--;
                }
                while (rx < imageData.Width && !image[rx, currentPoint.Y] && CheckColor(color, imageData[rx, currentPoint.Y], tolerance))
                {
                    image[rx, currentPoint.Y] = true;
                    rx++;
                }
                lx++;
                rx--;
                // In the row above, and below in the same way, each maximal run of unmarked
                // matching pixels under lx..rx is queued once, by its leftmost pixel. left and
                // right bound the current run as [left, right); a non-matching pixel closes the
                // run and starts the next one after itself.
                if (currentPoint.Y > 0)
                {
                    int left = lx;
                    int right = lx;
                    for (int dx = lx; dx <= rx; dx++)
                    {
                        if (!image[dx, currentPoint.Y - 1] && CheckColor(color, imageData[dx, currentPoint.Y - 1], tolerance))
                        {
                            right++;
                        }
                        else
                        {
                            if (right - left > 0)
                            {
                                pixels.Enqueue(new Point(left, currentPoint.Y - 1));
                            }
                            right++;
                            left = right;
                        }
                    }
                    // Queues a run that reaches rx, which the loop itself does not close.
                    if (right - left > 0)
                    {
                        pixels.Enqueue(new Point(left, currentPoint.Y - 1));
                    }
                }
                if (currentPoint.Y < imageData.Height - 1)
                {
                    int left = lx;
                    int right = lx;
                    for (int dx = lx; dx <= rx; dx++)
                    {
                        if (!image[dx, currentPoint.Y + 1] && CheckColor(color, imageData[dx, currentPoint.Y + 1], tolerance))
                        {
                            right++;
                        }
                        else
                        {
                            if (right - left > 0)
                            {
                                pixels.Enqueue(new Point(left, currentPoint.Y + 1));
                            }
                            right++;
                            left = right;
                        }
                    }
                    if (right - left > 0)
                    {
                        pixels.Enqueue(new Point(left, currentPoint.Y + 1));
                    }
                }
                // The bounding box grows with each processed span and each seed row.
                if (lx < minX) minX = lx;
                if (rx > maxX) maxX = rx;
                if (currentPoint.Y < minY) minY = currentPoint.Y;
                if (currentPoint.Y > maxY) maxY = currentPoint.Y;
            }
            // Right and bottom are made exclusive, one past the last filled column and row,
            // matching the < tests on rect.Right and rect.Bottom in GetOutLines.
            rect = Rectangle.FromLTRB(minX, minY, maxX + 1, maxY + 1);
            return image;

        }

        private static bool CheckColor(Color a, Color b, int tolerance)
        {
            // Weighted squared distance with a as the reference colour. Each squared RGB
            // difference plus one is scaled by a.A / 256, so a fully transparent reference
            // compares alpha only, while the alpha difference always counts in full. An identical
            // colour scores 0, so the start pixel always matches itself. With A = 255 and
            // tolerance 64 (limit 16384), a red difference of 100 gives 10001 × 255 / 256 = 9961
            // and matches, but 130 gives 16834 and fails.
            int squareSum = 0;
            int diff = a.R - b.R;
            squareSum += (1 + diff * diff) * a.A / 256;
            diff = a.G - b.G;
            squareSum += (1 + diff * diff) * a.A / 256;
            diff = a.B - b.B;
            squareSum += (1 + diff * diff) * a.A / 256;
            diff = a.A - b.A;
            squareSum += (diff * diff);
            return squareSum <= (4 * tolerance * tolerance);
        }
    }
}
