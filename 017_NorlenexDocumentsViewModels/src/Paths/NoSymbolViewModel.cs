/*
 * Draws a prohibition sign: an ellipse filling the box with two circular segments cut out of it,
 * leaving an outer ring and a diagonal bar from upper left to lower right. Both the ring thickness
 * and the bar width come from XRadius - XInnerRadius. The inner scale, clamped here to a narrower
 * range, therefore controls the whole sign.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using Norlenex.Documents.Elements.Paths;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Norlenex.Documents.ViewModels;

    public class NoSymbolViewModel : PathWithInnerPartViewModel
    {
        public NoSymbolViewModel(
            NoSymbolElement element, 
            DocumentViewModel parent) : 
            base(element, parent)
        {
        }

        /// <summary>
        /// Clamps to [0.5, 0.9]. At 0.5 the ratio passed to Asin below is (1 - 0.5) / 2 / 0.5 =
        /// 0.5, so the lower bound keeps that argument inside the valid range.
        /// </summary>
        public override double ActualInnerScale
        {
            get
            {
                if (this.Model.InnerScale < 0.5)
                {
                    return 0.5;
                }

                if (this.Model.InnerScale > 0.90)
                {
                    return 0.90;
                }

                return this.Model.InnerScale;
            }
        }

        protected override Geometry GetGeometry()
        {
            CombinedGeometry g = new CombinedGeometry()
            {
                GeometryCombineMode = GeometryCombineMode.Exclude,
                Geometry1 = new EllipseGeometry(
                    new Point(this.XRadius, this.YRadius), 
                    this.XRadius,
                    this.YRadius)
            };

            // Points are first worked out on a circle of radius XInnerRadius around (XRadius,
            // XRadius), with angle 0 straight up and angles growing clockwise; 7π/4 is upper left
            // and 3π/4 is lower right.
            Point p1 = new Point(this.XRadius, this.XRadius);
            // a shifts each end of the diagonal so that the chord between them runs parallel to it
            // at half the ring thickness from the centre. For XRadius 50 and scale 0.8 the
            // thickness is 10 and a = asin(5 / 40) ≈ 0.125, so each chord lies 5 from the centre
            // and the bar is 10 wide.
            double a = System.Math.Asin((this.XRadius - this.XInnerRadius) / 2 / this.XInnerRadius);
            double startArc1 = System.Math.PI * 7 / 4 - a;
            double endArc1 = System.Math.PI * 3 / 4 + a;
            Point arc1 = new Point(
                p1.X + this.XInnerRadius * System.Math.Sin(startArc1),
                p1.Y - this.XInnerRadius * System.Math.Cos(startArc1));
            Point arc2 = new Point(
                p1.X + this.XInnerRadius * System.Math.Sin(endArc1),
                p1.Y - this.XInnerRadius * System.Math.Cos(endArc1));
            double startArc2 = System.Math.PI * 7 / 4 + a;
            double endArc2 = System.Math.PI * 3 / 4 - a;
            Point arc3 = new Point(
                p1.X + this.XInnerRadius * System.Math.Sin(startArc2),
                p1.Y - this.XInnerRadius * System.Math.Cos(startArc2));
            Point arc4 = new Point(
                p1.X + this.XInnerRadius * System.Math.Sin(endArc2),
                p1.Y - this.XInnerRadius * System.Math.Cos(endArc2));
            // Multiplying the Y values by ActualHeight / ActualWidth maps the circle points onto
            // the ellipse; for a square box the factor is 1.
            double radio = this.ActualHeight / this.ActualWidth;
            arc1.Y *= radio;
            arc2.Y *= radio;
            arc3.Y *= radio;
            arc4.Y *= radio;
            // Each figure is a small arc closed back along its chord, giving one circular segment
            // on either side of the bar. The first sweeps through the lower left and the second
            // through the upper right.
            PathGeometry inner = new PathGeometry();
            PathFigure p = new PathFigure()
            {
                IsClosed = true,
                StartPoint = arc1
            };
            p.Segments.Add(new ArcSegment()
            {
                Size = new Size(this.XInnerRadius, this.YInnerRadius),
                Point = arc2,
                IsLargeArc = false,
                SweepDirection = SweepDirection.Counterclockwise
            });
            inner.Figures.Add(p);


            PathFigure p2 = new PathFigure()
            {
                IsClosed = true,
                StartPoint = arc3
            };
            p2.Segments.Add(new ArcSegment()
            {
                Size = new Size(this.XInnerRadius, this.YInnerRadius),
                Point = arc4,
                IsLargeArc = false,
                SweepDirection = SweepDirection.Clockwise
            });
            inner.Figures.Add(p2);

            // Excluding both segments from the ellipse leaves the ring and the bar between the two
            // chords.
            g.Geometry2 = inner ;
            return g;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("NoSymbol");
        }
    }
}
