/*
 * Builds the outline of a chord for a chord element: an elliptical arc drawn clockwise from the
 * start angle to the end angle, closed by a straight line back to its start. The shape sits
 * centred in the element's Width by Height box, takes its radii and angles from ArcViewModel, and
 * uses its own cursor.
 */
using System;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Documents.Elements.Paths;



namespace Norlenex.Document.Views.ViewModels.Paths;

public class ChordViewModel
    : ArcViewModel
{

    public ChordViewModel(ChordElement element, DocumentViewModel parent) : base(element, parent) {}

    protected override Geometry GetGeometry()
    {
        PathGeometry geometry = new();
        PathFigure figure =new ()
        {
            IsClosed = true,
        };
        Point center = new (Width/2, Height/2);
        // Angles run clockwise from twelve o'clock, because x grows with sine and y is
        // screen-down, so cosine is subtracted.
        Point start = new (
            center.X + XRadius * Math.Sin(StartAngleR), 
            center.Y - YRadius * Math.Cos(StartAngleR));
        Point end = new (
            center.X + XRadius * Math.Sin(EndAngleR), 
            center.Y - YRadius * Math.Cos(EndAngleR));
        figure.StartPoint = start;
        double angle = EndAngle - StartAngle; 
        bool isLargeArc = false;
        // Going clockwise, a negative difference covers 360 plus angle, so it is a large arc
        // whenever angle exceeds -180. For example, start 90 and end 30 give -60, and the sweep
        // covers 300.
        if (angle>0)
        {
            isLargeArc = angle > 180;
        }
        else
        {
            isLargeArc = angle > -180;
        }
        ArcSegment seg = new ()
        {
            SweepDirection = SweepDirection.Clockwise,
            Size = new Avalonia.Size(XRadius, YRadius),
            Point = end,
            IsLargeArc = isLargeArc
        };
        figure.Segments.Add(seg);
        geometry.Figures.Add(figure);
        return geometry;
    }

    public override Cursor GetCursor()
    {
        return CursorFactory.GetImageCursor("Chord", 0, 0);
    }
}
