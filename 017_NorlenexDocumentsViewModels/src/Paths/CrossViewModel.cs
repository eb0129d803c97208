/*
 * Builds the outline of a plus-shaped cross that fills the element's box. The thickness of both
 * arms comes from the inner scale that PathWithInnerPartViewModel provides. EditPoint places the
 * handle at the left edge of the vertical arm on the top edge, and GetEditPointRules binds one
 * ring rule to that property. GetGeometry reads XRadius, YRadius and their inner radii each time
 * it runs, so the outline follows the current size and scale.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using System.Collections.Generic;
    using Norlenex.Documents.Elements.Paths;
    using Norlenex.Documents.ViewModels.EditPointRules;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Norlenex.Documents.ViewModels;

    public class CrossViewModel : PathWithInnerPartViewModel
    {
        public CrossViewModel(CrossElement element, DocumentViewModel parent) :
            base(element, parent)
        {
        }

        /// <summary>
        /// Moves the handle from the base's mid-height position to the top edge, at the x where the
        /// vertical arm starts; with Width 100 and InnerScale 0.4 that is 50 - 20 = 30.
        /// </summary>
        public override Point EditPoint
        {
            get
            {
                return new Point(this.XRadius - this.XInnerRadius, 0); 
            }
        }

        protected override List<EditPointRule> GetEditPointRules()
        {
            // Binds to the same property name as the base rule but sets the handle position to
            // LeftTop.
            RingEditPointRule ep = new RingEditPointRule(this, "EditPoint");
            ep.Position = RingEditPointPosition.LeftTop;
            return new List<EditPointRule>()
            {
                ep
            };
        }

        protected override Geometry GetGeometry()
        {
            // Traces the twelve corners clockwise from the top-left of the vertical arm; for a 100
            // by 100 box at scale 0.4 they are (30,0), (70,0), (70,30), (100,30), (100,70),
            // (70,70), (70,100), (30,100), (30,70), (0,70), (0,30), (30,30), and IsClosed adds the
            // last edge back to the start.
            PathGeometry g = new PathGeometry();
            PathFigure p = new PathFigure();
            p.IsClosed = true;
            p.StartPoint = new Point(
                this.XRadius - this.XInnerRadius,
                0);

            // Arm edges are mirrored about the centre as Width - edit1.X, so the vertical arm is 2
            // * XInnerRadius wide; the horizontal arm uses YRadius - YInnerRadius the same way.
            Point edit1 = new Point(
                  this.XRadius - this.XInnerRadius,
                  0);
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      this.Width - edit1.X,
                      0),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      this.Width - edit1.X,
                      this.YRadius - this.YInnerRadius),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      this.Width,
                      this.YRadius - this.YInnerRadius),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      this.Width,
                      this.Height - this.YRadius + this.YInnerRadius),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      this.Width - edit1.X,
                      this.Height - this.YRadius + this.YInnerRadius),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      this.Width - edit1.X,
                      this.Height),
            });
            
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      edit1.X,
                      this.Height),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      edit1.X,
                      this.Height - this.YRadius + this.YInnerRadius),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      0,
                      this.Height - this.YRadius + this.YInnerRadius),
            });


            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      0,
                      this.YRadius - this.YInnerRadius),
            });
            p.Segments.Add(new LineSegment()
            {
                Point = new Point(
                      edit1.X,
                      this.YRadius - this.YInnerRadius),
            });

            g.Figures.Add(p);
            return g;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Cross");
        }
    }
}
