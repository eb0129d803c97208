/*
 * Anchor over a LineSegment: reading and writing the anchor reads and writes the segment's single
 * end point directly.
 */
using Avalonia.Media;
using Avalonia;

namespace Norlenex.Document.Views.VectorElements
{
    public class LineAnchor(LineSegment lineSegment) : Anchor(lineSegment)
    {
        private LineSegment _lineSegment = lineSegment;
        public override Point GetPoint()
            => _lineSegment.Point;

        public override void SetPoint(Point newPoint)
            => _lineSegment.Point = newPoint;
    }
}
