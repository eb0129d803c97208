/*
 * Draws a plus-shaped outline as one closed twelve-corner polygon whose arm widths come from the
 * inner radii. It also exposes one ring edit point on the top edge, which the user drags to change
 * InnerScale. The edit point's getter returns the polygon's start corner, so the handle sits on
 * the outline.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using Norlenex.Document.Views.EditPointRules;
using norlenex.util;
using System.Collections.Generic;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class CrossViewModel : PathWithInnerPartViewModel
    {
        public CrossViewModel(CrossElement element, DocumentViewModel parent) : base(element, parent)
        {
        }
        public override Point EditPoint
        {
            get
            {
                return new Point(XRadius - XInnerRadius, 0);
            }
            set
            {
                // Turns the drag position into a scale: with XRadius 50, dropping the handle at X
                // 20 gives InnerScale (50 - 20) / 50 = 0.6.
                InnerScale = (XRadius - value.X) / XRadius;
            }
        }

        protected override List<EditPointRule> GetEditPointRules()
        {
            // The rule is given the property name as a string, so EditPoint must keep that name
            // for the handle to bind.
            return new List<EditPointRule> ()
            {
                new RingEditPointRule(this, nameof(EditPoint)){ Position = RingEditPointPosition.Top }
            };
        }

        /// <summary>
        /// 获取几何
        /// </summary>
        /// <returns></returns>
        protected override Geometry GetGeometry()
        {
            var geometry = new PathGeometry();
            // The start X is the left edge of the vertical bar, and later vertices mirror it as
            // Width minus that value. The horizontal bar spans from YRadius - YInnerRadius down to
            // Height minus the same amount.
            var figure = new PathFigure()
            {
                IsClosed = true,
                StartPoint = new Point(XRadius - XInnerRadius, 0)
            };

            figure.Segments.Add(new LineSegment() { Point = new Point(Width - figure.StartPoint.X, 0) });
            figure.Segments.Add(new LineSegment() { Point = new Point(Width - figure.StartPoint.X, YRadius - YInnerRadius) });
            figure.Segments.Add(new LineSegment() { Point = new Point(Width, YRadius - YInnerRadius) });
            figure.Segments.Add(new LineSegment() { Point = new Point(Width, Height - YRadius + YInnerRadius) });
            figure.Segments.Add(new LineSegment() { Point = new Point(Width - figure.StartPoint.X, Height - YRadius + YInnerRadius) });
            figure.Segments.Add(new LineSegment() { Point = new Point(Width - figure.StartPoint.X, Height) });
            figure.Segments.Add(new LineSegment() { Point = new Point(figure.StartPoint.X, Height) });
            figure.Segments.Add(new LineSegment() { Point = new Point(figure.StartPoint.X, Height - YRadius + YInnerRadius) });
            figure.Segments.Add(new LineSegment() { Point = new Point(0, Height - YRadius + YInnerRadius) });
            figure.Segments.Add(new LineSegment() { Point = new Point(0, YRadius - YInnerRadius) });
            // The last corner is the inner top-left notch, and IsClosed draws the final edge back
            // up to the start point.
            figure.Segments.Add(new LineSegment() { Point = new Point(figure.StartPoint.X, YRadius - YInnerRadius) });
            

            geometry.Figures.Add(figure);
            return geometry;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Cross", 0, 0);
        }
    }

}
