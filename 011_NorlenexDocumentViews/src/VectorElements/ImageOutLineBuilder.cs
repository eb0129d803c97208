/*
 * Traces the outlines of one colour region of a bitmap as polygons of corner points. GetOutLines
 * flood-fills from a start pixel into a binary mask of pixels within Tolerance of that pixel's
 * colour. It then repeatedly raster-scans the mask for a set pixel, follows that contour along
 * pixel corners, rasterises the polygon with GetScans, and inverts the polygon's spans in the mask
 * before searching again. Contours equal to the image frame are dropped, and GetOptimizatedLines
 * copies the rest.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace Norlenex.Document.Views.VectorElements
{
    public class ImageOutLineBuilder
    {
        #region private members

        /// <summary>
        /// Polygon edge for GetScans, covering rows miny up to maxy − 1; x and dxdy are scaled by
        /// 256 (8 fractional bits), as GetScans builds and reads them with shifts of 8.
        /// </summary>
        private struct Edge
        {
            public int miny;
            public int maxy;
            public int x;
            public int dxdy;

            public Edge(int miny, int maxy, int x, int dxdy)
            {
                this.miny = miny;    /* starting y coordinate */
                this.maxy = maxy;    /* ending y coordinate */
                this.x = x;           /* starting x coordinate (16.16 fixed) */
                this.dxdy = dxdy; /* scan along x for each step of an y (16.16 fixed)*/
            }
        }

        /// <summary>
        /// CheckColor accepts a distance of up to Tolerance² × 4; with 64 that is 16384.
        /// </summary>
        private const int DefaultTolerance = 64;
        private const double DefaultMinFootPointDitance = 0.0001;
        private IImageData _imageData;
        #endregion

        public ImageOutLineBuilder(Bitmap image)
        {
            Tolerance = DefaultTolerance;
            MinFootPointDitance = DefaultMinFootPointDitance;
            _imageData = ImageFactory.GetImageData(image);
        }
        public IImageData GetImageData()
        {
            return _imageData;
        }
        public int Tolerance { get; set; }
        public double MinFootPointDitance { get; set; }

        /// <summary>
        /// Copies each point array into a List with coordinates unchanged, and keeps only lists
        /// with at least two points.
        /// </summary>
        public List<List<Point>> GetOptimizatedLines(List<Point[]> lines)
        {
            var result = new List<List<Point>>();
            foreach (var points in lines)
            {
                var line = new List<Point>();
                foreach (var p in points)
                {
                    var scaled = new Point(p.X, p.Y);
                    line.Add(scaled);
                }
                if (line.Count > 1)
                {
                    result.Add(line);
                }
            }

            return result;
        }

        /// <summary>
        /// 이미지로부터 Line 정보를 가져 옴
        /// </summary>
        /// <param name="startPoint">시작점 : 반드시 색상이 있는 위치여야 함</param>
        /// <returns>테두리 포인트 정보를 가지는 List</returns>
        public List<List<Point>> GetOutLines(Point startPoint)
        {
            var lines = new List<Point[]>();
            // rect bounds the filled region, with Right and Bottom one past its last column and
            // row.
            var binaryScaned = GetBinaryImage(GetImageData(), startPoint, Tolerance, out Rect rect);

            if (!binaryScaned.IsEmpty)
            {
                // scanPoint is never reset, so after each contour the raster search resumes from
                // the previous contour's start pixel.
                var scanPoint = new Point(rect.Left, rect.Top);
                var points = new List<Point>();
                while (true)
                {
                    var isFounded = false;
                    while (true)
                    {
                        if (binaryScaned[scanPoint])
                        {
                            isFounded = true;
                            break;
                        }

                        scanPoint = scanPoint.WithX(scanPoint.X + 1);
                        if (scanPoint.X >= rect.Right)
                        {
                            scanPoint = scanPoint.WithY(scanPoint.Y + 1);
                            scanPoint = scanPoint.WithX(rect.Left);
                            if (scanPoint.Y >= rect.Bottom)
                                break;
                        }
                    }

                    if (!isFounded)
                        break;

                    // 경계 포인트를 찾는 과정
                    points.Clear();
                    // Tracing starts as if the last step went from (x, y + 1) up to (x, y), giving
                    // direction (0, −1).
                    var previousPoint = new Point(scanPoint.X, scanPoint.Y + 1);
                    var followPoint = new Point(scanPoint.X, scanPoint.Y);
                    var startPointer = followPoint;
                    var scan1Point = new Point(0, 0);
                    var scan2point = new Point(0, 0);
                    // Moves one unit per pass until the next position is scanPoint again, which
                    // closes the contour.
                    do
                    {
                        // With d = followPoint − previousPoint, scan1Point lies half a unit ahead
                        // of followPoint and to the left of d, and scan2Point half a unit ahead
                        // and to the right. Example for d = (0, −1) at (5, 3): right = (0 − 1 +
                        // 2)/2 + 5 − 1 = 4.5, up = 2.5, left = 5.5 and down = 2.5.
                        var right = (followPoint.X - previousPoint.X +
                                     (followPoint.Y - previousPoint.Y) +
                                     2) /
                                    2
                                    + followPoint.X - 1;
                        var up = (followPoint.Y - previousPoint.Y -
                                  (followPoint.X - previousPoint.X) +
                                  2) /
                                 2
                                 + followPoint.Y - 1;
                        scan1Point = new Point(right, up);

                        var left = (followPoint.X - previousPoint.X -
                                    (followPoint.Y - previousPoint.Y) +
                                    2) /
                                   2
                                   + followPoint.X - 1;
                        var down = (followPoint.Y - previousPoint.Y +
                                    (followPoint.X - previousPoint.X) +
                                    2) /
                                   2
                                   + followPoint.Y - 1;
                        scan2point = new Point(left, down);

                        // startPointer equals followPoint here. A set scan1Point turns left by
                        // adding (dy, −dx); otherwise a set scan2Point goes straight by adding d;
                        // otherwise the trace turns right by adding (−dy, dx). For d = (0, −1)
                        // these steps are (−1, 0), (0, −1) and (1, 0). Points outside rect count
                        // as unset.
                        if (rect.Contains(scan1Point) && binaryScaned[scan1Point])
                        {
                            var newX = startPointer.X + followPoint.Y - previousPoint.Y;
                            var newY = startPointer.Y - (followPoint.X - previousPoint.X);
                            startPointer = new Point(newX, newY);
                        }
                        else if (rect.Contains(scan2point) && binaryScaned[scan2point])
                        {
                            var newX = startPointer.X + (followPoint.X - previousPoint.X);
                            var newY = startPointer.Y + (followPoint.Y - previousPoint.Y);
                            startPointer = new Point(newX, newY);
                        }
                        else
                        {
                            var newX = startPointer.X - (followPoint.Y - previousPoint.Y);
                            var newY = startPointer.Y + (followPoint.X - previousPoint.X);
                            startPointer = new Point(newX, newY);
                        }

                        // followPoint is recorded only when the step changes sign in X or Y, so
                        // straight runs add nothing and points holds only the corners.
                        if (Math.Sign(startPointer.X - followPoint.X) !=
                            Math.Sign(followPoint.X - previousPoint.X) ||
                            Math.Sign(startPointer.Y - followPoint.Y) !=
                            Math.Sign(followPoint.Y - previousPoint.Y))
                        {
                            points.Add(followPoint);
                        }

                        previousPoint = followPoint;
                        followPoint = startPointer;
                    } while (startPointer.X != scanPoint.X || startPointer.Y != scanPoint.Y);

                    // The polygon's spans go to Invert before the search resumes at scanPoint;
                    // unless that call unsets scanPoint, the same contour would be found again.
                    var arrPoints = points.ToArray();

                    //Line의 내부에 색상이 있을 경우, 색상 삭제
                    foreach (var scan in GetScans(arrPoints))
                        binaryScaned.Invert(scan);

                    // Frame contours are skipped here, after their spans have already been
                    // inverted.
                    if (!IsEdge(arrPoints))
                        lines.Add(arrPoints);
                }
            }

            return GetOptimizatedLines(lines);
        }

        /// <summary>
        /// Returns true only for exactly four points that equal, in any order, the image corners
        /// (0,0), (0,h), (w,0) and (w,h).
        /// </summary>
        private bool IsEdge(Point[] points)
        {
            if (points.Length == 4)
            {
                var w = _imageData.Width;
                var h = _imageData.Height;
                if (Array.Exists(points, x => x == new Point(0, 0)) &&
                    Array.Exists(points, x => x == new Point(0, h)) &&
                    Array.Exists(points, x => x == new Point(w, 0)) &&
                    Array.Exists(points, x => x == new Point(w, h)))
                    return true;
            }

            return false;
        }

        #region scanLine

        private static ScanLine[] GetScans(Point[] vertices)
        {
            return GetScans(vertices, 0, vertices.Length);
        }

        /// <summary>
        /// Makes two passes over the rows from the lowest miny to maxy. The first counts spans to
        /// size result; the second keeps an active edge list sorted by x and emits one span per
        /// pair of edges.
        /// </summary>
        private static ScanLine[] GetScans(Point[] vertices, int startIndex, int length)
        {
            if (length > vertices.Length - startIndex)
                throw new ArgumentException("out of bounds: length > vertices.Length - startIndex");

            double maxy = 0;
            Edge[] edgelist = new Edge[length];
            int edgecount = 0;
            for (int i = startIndex; i < startIndex + length; i++)
            {
                Point v1 = vertices[i];
                // The index wraps back to startIndex, so the last edge joins the last vertex to
                // the first.
                Point v2 = vertices[(i + 1 - startIndex) % length + startIndex];

                if (v1.Y > v2.Y)
                {
                    Point p = v1;
                    v1 = v2;
                    v2 = p;
                }

                // dx holds the edge height; horizontal edges are skipped, which also keeps the
                // division below from dividing by zero.
                double dx = v2.Y - v1.Y;
                if (dx == 0)
                    continue;

                // Example: v1 = (2, 0) and v2 = (6, 4) give x = 2 << 8 = 512 and dxdy = (4 << 8) /
                // 4 = 256, one pixel per row.
                edgelist[edgecount] = new Edge((int)v1.Y, (int)v2.Y, (int)v1.X << 8, (int)(((int)(v2.X - v1.X) << 8) / dx));

                maxy = Math.Max(maxy, v2.Y);
                edgecount++;
            }

            // Selection sort by miny, so edges become active in row order.
            for (int i = 0; i < edgecount - 1; i++)
            {
                int k = i;

                for (int j = i + 1; j < edgecount; j++)
                    if (edgelist[j].miny < edgelist[k].miny)
                        k = j;

                if (k != i)
                {
                    Edge tmp = edgelist[k];
                    edgelist[k] = edgelist[i];
                    edgelist[i] = tmp;
                }
            }

            int scanlinescount = 0, edgenum = 0, listnum = 0;
            int miny = edgelist[0].miny;

            while (listnum < edgecount - 1 && edgelist[listnum + 1].miny == miny)
                listnum++;

            while (miny <= maxy)
            {
                while (listnum < edgecount - 1 && edgelist[listnum + 1].miny == miny)
                    listnum++;

                int i = 0;
                // Counts the edges in the window edgenum..listnum that still cross this row; each
                // pair bounds one span, hence i >> 1.
                for (int l = edgenum; l <= listnum; l++)
                    if (edgelist[l].maxy > miny)
                        i++;

                scanlinescount += i >> 1;

                miny++;

                while (edgenum < edgecount - 1 && edgelist[edgenum].maxy <= miny)
                    edgenum++;

                if (edgenum > listnum)
                    listnum = edgenum;
            }


            ScanLine[] result = new ScanLine[scanlinescount];

            int[] sortbuffer = new int[edgecount];
            int sbp = 0;
            miny = edgelist[0].miny;
            int sbcount = 0;
            while (miny <= maxy)
            {
                for (int i = 0; i < edgecount; i++)
                    if (edgelist[i].miny == miny)
                    {
                        sortbuffer[sbp] = i;
                        sbp++;
                    }

                // Selection sort of the active edge indices by current x.
                for (int i = 0; i < (sbp - 1); i++)
                {
                    int k = i;
                    for (int l = i + 1; l < sbp; l++)
                        if (edgelist[sortbuffer[l]].x < edgelist[sortbuffer[k]].x)
                            k = l;

                    if (k != i)
                    {
                        int temp = sortbuffer[k];
                        sortbuffer[k] = sortbuffer[i];
                        sortbuffer[i] = temp;
                    }
                }

                for (int l = 0; l < sbp; l += 2)
                {
                    Edge e1 = edgelist[sortbuffer[l]];
                    Edge e2 = edgelist[sortbuffer[l + 1]];

                    // x1 rounds the left edge up and x2 rounds the right edge down. Example: e1.x
                    // = 640 (2.5) gives (640 + 255) >> 8 = 3 and e2.x = 1536 gives 6, so the
                    // ScanLine gets x 3 and a third argument of 6 − 3 = 3.
                    int x1 = (e1.x + 255) >> 8;
                    int x2 = e2.x >> 8;

                    result[sbcount] = new ScanLine(x1, miny, x2 - x1);
                    sbcount++;
                }

                miny++;

                // Removes edges whose maxy is the new row while keeping the order, so each edge
                // covers rows miny to maxy − 1.
                int k2 = 0;
                while (k2 < sbp && sbp > 0)
                    if (edgelist[sortbuffer[k2]].maxy == miny)
                    {
                        for (int i = k2 + 1; i < sbp; i++) sortbuffer[i - 1] = sortbuffer[i];
                        sbp--;
                    }
                    else
                        k2++;

                for (int k = 0; k < sbp; k++)
                    edgelist[sortbuffer[k]].x += edgelist[sortbuffer[k]].dxdy;
            }

            return result;
        }
        #endregion

        #region utility method
        /// <summary>
        /// Span-based flood fill from startPoint: a pixel joins when it is unmarked and CheckColor
        /// accepts it against the start colour. Each seed is widened into a horizontal run, the
        /// rows above and below are searched within that run, and the run extents build rect.
        /// </summary>
        private static IBinaryImage GetBinaryImage(IImageData imageData, Point startPoint, int tolerance, out Rect rect)
        {
            var visited = ImageFactory.GetBinaryImage(imageData.Width, imageData.Height);
            var queue = new Queue<Point>(16);
            queue.Enqueue(startPoint);
            var color = imageData[startPoint];
            int top = int.MaxValue, bottom = int.MinValue, left = int.MaxValue, right = int.MinValue;
            while (queue.Count > 0)
            {
                Point p = queue.Dequeue();

                // The left walk begins left of the seed and the right walk begins at it, so the
                // seed pixel is tested once.
                int left1 = (int)p.X - 1;
                while (left1 >= 0 && !visited[left1, (int)p.Y] && CheckColor(color, imageData[left1, (int)p.Y], tolerance))
                {
                    visited[left1, (int)p.Y] = true;
                    left1--;
                }
                int right1 = (int)p.X;
                while (right1 < imageData.Width && !visited[right1, (int)p.Y] && CheckColor(color, imageData[right1, (int)p.Y], tolerance))
                {
                    visited[right1, (int)p.Y] = true;
                    right1++;
                }

                // Both walks overshoot by one; these steps make left1..right1 the inclusive run.
                left1++;
                right1--;
                if (p.Y > 0)
                {
                    // lastPassed marks the start of the current fillable run in the neighbour row
                    // and lastQueued one past its end; each maximal run queues one seed at its
                    // left end. Example: a run of 2..6 with pixels 2, 3, 5 and 6 fillable above
                    // queues (2, y − 1) and (5, y − 1).
                    int lastPassed = left1, lastQueued = left1;
                    for (int x = left1; x <= right1; x++)
                    {
                        if (!visited[x, (int)p.Y - 1] && CheckColor(color, imageData[x, (int)p.Y - 1], tolerance))
                            lastQueued++;
                        else
                        {
                            if (lastQueued - lastPassed > 0)
                                queue.Enqueue(new Point(lastPassed, p.Y - 1));

                            lastQueued++;
                            lastPassed = lastQueued;
                        }
                    }
                    if (lastQueued - lastPassed > 0)
                        queue.Enqueue(new Point(lastPassed, p.Y - 1));
                }
                if (p.Y < imageData.Height - 1)
                {
                    int lastPassed = left1, lastQueued = left1;
                    for (int x = left1; x <= right1; x++)
                    {
                        if (!visited[x, (int)p.Y + 1] && CheckColor(color, imageData[x, (int)p.Y + 1], tolerance))
                            lastQueued++;
                        else
                        {
                            if (lastQueued - lastPassed > 0)
                                queue.Enqueue(new Point(lastPassed, p.Y + 1));

                            lastQueued++;
                            lastPassed = lastQueued;
                        }
                    }
                    if (lastQueued - lastPassed > 0)
                        queue.Enqueue(new Point(lastPassed, p.Y + 1));

                }

                if (left1 < left)
                    left = left1;

                if (right1 > right)
                    right = right1;

                if (p.Y < top)
                    top = (int)p.Y;

                if (p.Y > bottom)
                    bottom = (int)p.Y;
            }

            // The +1 makes rect cover whole pixels: columns 3..7 and rows 2..4 give Rect(3, 2, 5,
            // 3).
            rect = new Rect(left, top, right + 1 - left, bottom + 1 - top);
            return visited;
        }

        /// <summary>
        /// Each RGB difference is squared, increased by 1, and scaled by a's alpha / 256 in integer
        /// arithmetic; the alpha difference is added unscaled. Example with an opaque a and red off
        /// by 100: 10001 × 255 / 256 = 9961, the other terms give 0, and 9961 is within 16384 for
        /// tolerance 64. A fully transparent reference compares alpha only.
        /// </summary>
        private static bool CheckColor(Color a, Color b, int tolerance)
        {
            int sum = 0;
            // red color
            int d = a.R - b.R;
            sum += (1 + d * d) * a.A / 256;
            // green color
            d = a.G - b.G;
            sum += (1 + d * d) * a.A / 256;
            // blue color
            d = a.B - b.B;
            sum += (1 + d * d) * a.A / 256;
            // alpha
            d = a.A - b.A;
            sum += d * d;

            return (sum <= tolerance * tolerance * 4);
        }
        #endregion

        ~ImageOutLineBuilder()
        {
            _imageData = null;
        }
    }
}
