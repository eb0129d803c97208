/*
 * Anchor over a cubic Bézier segment whose anchored point is Point3, the segment's end point.
 */
using Avalonia.Media;
using Avalonia;

namespace Norlenex.Document.Views.VectorElements
{
    public class BezierAnchor(BezierSegment bezierSegment) : Anchor(bezierSegment)
    {
        private BezierSegment _bezierSegment = bezierSegment;
        public override void SetPoint(Point newPoint)
            => _bezierSegment.Point3 = newPoint;

        public override Point GetPoint()
            => _bezierSegment.Point3;

        /// <summary>
        /// Shifts the second control point by the same offset before the base Move shifts Point3,
        /// so the vector from Point2 to Point3 is unchanged.
        /// </summary>
        public override void Move(double left, double top)
        {
            _bezierSegment.Point2 = new Point(_bezierSegment.Point2.X + left, _bezierSegment.Point2.Y + top);
            base.Move(left, top);
        }
    }
}
