/*
 * Draws an L-shaped polygon from the box's left and bottom edges plus two edit points supplied by
 * the base view model, so dragging either point reshapes the notch.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using norlenex.util;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class LShapeViewModel : PathWithTwoEditPointViewModel
    {
        public LShapeViewModel(LShapeElement element, DocumentViewModel parent) : base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            var geometry = new PathGeometry();
            var figure = new PathFigure()
            {
                IsClosed = true,
                StartPoint = new Point(0, 0)
            };
            figure.Segments.Add(new LineSegment() { Point = new Point(0, Height)});
            figure.Segments.Add(new LineSegment() { Point = new Point(Width, Height) });
            // The inner corner takes its X from EditPoint1 and its Y from EditPoint2, so both
            // notch edges stay axis-aligned wherever the points are. Closing the figure returns
            // from EditPoint1 to (0, 0).
            figure.Segments.Add(new LineSegment() { Point = EditPoint2 });
            figure.Segments.Add(new LineSegment() { Point = new Point(EditPoint1.X, EditPoint2.Y) });
            figure.Segments.Add(new LineSegment() { Point = EditPoint1 });

            geometry.Figures.Add(figure);
            return geometry;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("LShape", 0, 0);
        }
    }
}
