/*
 * Builds the crescent outline as one path figure. An outer arc runs from the top centre to the
 * bottom centre. When the inner part is scaled below full size, a narrower arc then runs back to
 * the top and cuts out the hollow.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using norlenex.util;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class CrescentViewModel : PathWithInnerPartViewModel
    {
        public CrescentViewModel(CrescentElement element, DocumentViewModel parent) : base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            var geometry = new PathGeometry();
            var figure = new PathFigure()
            {
                IsClosed = InnerScale < 1,
                StartPoint = new Point(Width / 2, 0),
            };
            figure.Segments.Add(new ArcSegment() { Point = new Point(Width / 2, Height), Size = new Size(XRadius, YRadius), SweepDirection = SweepDirection.CounterClockwise });
            // At InnerScale 1 or more only the outer arc is drawn, and the figure stays open
            // because IsClosed uses the same test.
            if (InnerScale < 1)
            {
                figure.Segments.Add(new ArcSegment() { Point = new Point(Width / 2, 0), Size = new Size(XInnerRadius, YRadius), SweepDirection = SweepDirection.Clockwise, IsLargeArc = false });
            }

            geometry.Figures.Add(figure);
            return geometry;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Crescent", 0, 0);
        }

    }

}
