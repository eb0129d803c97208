/*
 * Outlines an L shape from the box's bottom corners and the two handles EditPoint1 and EditPoint2
 * from PathWithTwoEditPointViewModel. Moving either handle reshapes the two bars without changing
 * the box.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using Norlenex.Documents.Elements.Paths;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Norlenex.Documents.ViewModels;

    public class LShapeViewModel : PathWithTwoEditPointViewModel
    {
        public LShapeViewModel(LShapeElement element, DocumentViewModel parent) : 
            base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            // Corners run (0,0), (0,H), (W,H), EditPoint2, the inner corner (EditPoint1.X,
            // EditPoint2.Y), then EditPoint1. With a 100 by 100 box, EditPoint1 at (30,0) and
            // EditPoint2 at (100,60), this gives a 30-wide upright bar over a 40-high foot.
            PathGeometry g = new PathGeometry();
            PathFigure p = new PathFigure()
            {
                IsClosed = true,
                StartPoint = new Point(0, 0)
            };
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(0, this.Height),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(this.Width, this.Height),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = this.EditPoint2,
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(this.EditPoint1.X, this.EditPoint2.Y),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = this.EditPoint1,
            });
            g.Figures.Add(p);
            return g;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("LShape");
        }
    }
}
