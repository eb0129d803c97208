/*
 * Draws a heart as one closed figure of six cubic Bezier curves scaled to the current Width and
 * Height, so the shape stretches with the box.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using norlenex.util;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class HeartViewModel : PathViewModel
    {
        public HeartViewModel(HeartElement element, DocumentViewModel parent) : base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            var geometry = new PathGeometry();
            var figure = new PathFigure()
            {
                IsClosed = true,
                StartPoint = new Point(Width / 2, Height)
            };
            // Right lobe: from the bottom tip up the right edge to (Width, Height/4), over the top
            // at three quarters of the width, then down into the central dip at (Width/2,
            // Height/6). For an 80 by 60 box that dip is at (40, 10).
            figure.Segments.Add(new BezierSegment() { Point1 = new Point(Width, Height / 2), Point2 = new Point(Width, Height *3/ 8), Point3= new Point(Width, Height /4) });
            figure.Segments.Add(new BezierSegment() { Point1 = new Point(Width, Height / 8), Point2 = new Point(Width*0.9, 0), Point3 = new Point(Width*3/4, 0) });
            figure.Segments.Add(new BezierSegment() { Point1 = new Point(Width*5/8, 0), Point2 = new Point(Width / 2, Height/10), Point3 = new Point(Width / 2, Height/6) });
            // The left lobe mirrors the right one, and the last curve returns to the bottom tip.
            figure.Segments.Add(new BezierSegment() { Point1 = new Point(Width / 2, Height / 10), Point2 = new Point(Width * 3 / 8,0), Point3 = new Point(Width / 4, 0) });
            figure.Segments.Add(new BezierSegment() { Point1 = new Point(Width / 10, 0), Point2 = new Point(0, Height / 8), Point3 = new Point(0, Height / 4) });
            figure.Segments.Add(new BezierSegment() { Point1 = new Point(0, Height*3 / 8), Point2 = new Point(0, Height / 2), Point3 = new Point(Width / 2, Height) });
            geometry.Figures.Add(figure);
            return geometry;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Heart", 0, 0);
        }
    }
}
