/*
 * Anchor subclass bound to an ArcSegment, which it hands to the base class as the anchor's Source
 * object.
 */
using System;
using Avalonia.Media;
using Avalonia;

namespace Norlenex.Document.Views.VectorElements
{
    public class ArcAnchor(ArcSegment arcSegment) : Anchor(arcSegment)
    {
        public override void SetPoint(Point newPoint)
        {
            throw new NotImplementedException();
        }

        public override Point GetPoint()
        {
            throw new NotImplementedException();
        }
    }
}
