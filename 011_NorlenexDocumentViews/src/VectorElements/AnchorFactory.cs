/*
 * Picks the Anchor subclass for a path segment: line segments get a LineAnchor, and Bézier
 * segments get a BezierAnchor over their end point.
 */
using System;
using Avalonia.Media;

namespace Norlenex.Document.Views.VectorElements
{
    public static class AnchorFactory
    {
        public static Anchor GetAnchorPoint(PathSegment segment)
        {
            if (segment is LineSegment)
                return new LineAnchor((segment as LineSegment)!);
            else if (segment is BezierSegment)
                return new BezierAnchor((segment as BezierSegment)!);

            throw new NotImplementedException();
        }
    }
}
