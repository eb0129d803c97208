/*
 * Draws a heart scaled to the element's box as one closed figure of six cubic Bezier segments,
 * symmetric about x = Width / 2.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using Norlenex.Documents.Elements.Paths;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows;
    using Norlenex.Documents.ViewModels;

    public class HeartViewModel : PathViewModel
    {
        public HeartViewModel(HeartElement element, DocumentViewModel parent)
            : base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            PathGeometry g = new PathGeometry();
            // Starts at the bottom tip and runs counterclockwise on screen. It goes up the right
            // side to (W, H/4), over the right lobe to (3W/4, 0), down into the notch at (W/2,
            // H/6), then over the left lobe and back to the tip; for an 80 by 120 box the notch
            // sits at (40, 20).
            PathFigure p1 = new PathFigure
            {
                IsClosed = true,
                StartPoint = new Point(
                    this.Width / 2,
                    this.Height)
            };
            p1.Segments.Add(new BezierSegment()
            {
                Point1 = new Point(this.Width, this.Height / 2),
                Point2 = new Point(this.Width, 3 * this.Height / 8),
                Point3 = new Point(this.Width, this.Height / 4),
            });
            p1.Segments.Add(new BezierSegment()
            {
                Point1 = new Point(this.Width, this.Height / 8),
                Point2 = new Point(0.9 * this.Width, 0),
                Point3 = new Point(3 * this.Width / 4, 0),
            });
            // IsSmoothJoin on this segment and the next keeps the joins at the top of the right
            // lobe and at the notch from being stroked as corners; both control points beside the
            // notch sit directly above it at (W/2, H/10).
            p1.Segments.Add(new BezierSegment()
            {
                Point1 = new Point(5 * this.Width / 8, 0),
                Point2 = new Point(this.Width / 2, this.Height / 10),
                Point3 = new Point(this.Width / 2, this.Height / 6),
                IsSmoothJoin = true,
            });
            p1.Segments.Add(new BezierSegment()
            {
                Point1 = new Point(this.Width / 2, this.Height / 10),
                Point2 = new Point(3 * this.Width / 8, 0),
                Point3 = new Point(this.Width / 4, 0),
                IsSmoothJoin = true,
            });
            p1.Segments.Add(new BezierSegment()
            {
                Point1 = new Point(this.Width / 10, 0),
                Point2 = new Point(0, this.Height / 8),
                Point3 = new Point(0, this.Height / 4),
            });
            // The last segment ends exactly on the tip, so IsClosed adds no visible edge.
            p1.Segments.Add(new BezierSegment()
            {
                Point1 = new Point(0, 3 * this.Height / 8),
                Point2 = new Point(0, this.Height / 2),
                Point3 = new Point(this.Width / 2, this.Height),
            });

            g.Figures.Add(p1);
            return g;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Heart");
        }
    }
}
