/*
 * Draws a pie slice for a sector element. It draws an elliptical arc from the start angle to the
 * end angle, then a line back to the centre, and closes the figure. Angles are measured clockwise
 * from straight up.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Linq;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class SectorViewModel : ArcViewModel
    {
        public SectorViewModel(SectorElement element, DocumentViewModel parent) : base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            //Sector：SweepDirection：顺时针画弧，再连接圆心并闭合
            PathGeometry geometry = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.IsClosed = true;
            var center = new Point(Width / 2, Height / 2);
            // StartAngleR and EndAngleR are passed to Math.Sin and Math.Cos, so they are in
            // radians. Sine on x and minus cosine on y put 0 at the top, with angles increasing
            // clockwise.
            var from = new Point(center.X + XRadius * Math.Sin(StartAngleR), center.Y - YRadius * Math.Cos(StartAngleR)); //注意画图是右侧、向下为正
            var to = new Point(center.X + XRadius * Math.Sin(EndAngleR), center.Y - YRadius * Math.Cos(EndAngleR));


            figure.StartPoint = from;
            double angle = EndAngle - StartAngle;
            bool isCounter = false;
            // The arc always sweeps clockwise, so the large-arc flag must match the clockwise
            // distance. A positive span over 180 is large. A negative span is large unless it is
            // -180 or less, because going clockwise from start to end then covers 360 plus the
            // span. Example: 0 to 90 gives a small arc; 90 to 0 (span -90) gives a 270° large arc.
            if (angle > 0)
            {
                isCounter = angle > 180;
            }
            else
            {
                isCounter = angle > -180;
            }
            ArcSegment arc = new ArcSegment()
            {
                SweepDirection = SweepDirection.Clockwise,
                Size = new Size(XRadius, YRadius),
                Point = to,
                IsLargeArc = isCounter
            };

            figure.Segments.Add(arc);

            var segment2 = new LineSegment()
            {
                Point = center
            };
            figure.Segments.Add(segment2);

            geometry.Figures.Add(figure);

            return geometry;
        }

        public override Cursor GetCursor()
        {
            // Only a span of exactly 90 uses the quarter cursor. Any other span, for example 270,
            // uses the half cursor.
            if (EndAngle - StartAngle == 90)
            {
                return CursorFactory.GetImageCursor("Sector.Quarter");
            }
            else
            {
                return CursorFactory.GetImageCursor("Sector.Half");
            }
        }
    }
}
