/*
 * Draws a chord: an elliptical arc inside the box, running from the start angle to the end angle,
 * and closed by a straight line between its two ends. It reuses the angles and radii of
 * ArcViewModel and replaces only the geometry and the cursor.
 */
using System;
using System.Windows;
using Norlenex.Documents.Elements.Operations;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.Tools;
using Norlenex.Documents.ViewModels.EditPointRules;
using Norlenex.Documents.ViewModels.Operations;
using System.Windows.Media;
using Utils.WpfDesign;
using System.Windows.Input;
using Geometrys;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class ChordViewModel : ArcViewModel
    {
        public ChordViewModel(ChordElement element, DocumentViewModel parent)
            : base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            PathGeometry ret = new PathGeometry() ;
            PathFigure figure = new PathFigure();
            figure.IsClosed = true;
            Point center = new Point(Width / 2, Height / 2);
            // Angles start at the top of the ellipse and grow clockwise on screen, since x adds a
            // sine and y subtracts a cosine while y points down.
            Point startPoint = new Point(center.X + XRadius * Math.Sin(this.StartAngleR), center.Y - YRadius * Math.Cos(this.StartAngleR));
            Point endPoint = new Point(center.X + XRadius * Math.Sin(this.EndAngleR), center.Y - YRadius * Math.Cos(this.EndAngleR));
            figure.StartPoint = startPoint;
            double angle = this.EndAngle - this.StartAngle;
            bool isLargeArc = false;
            // The sweep is clockwise, covering angle degrees when angle is positive and 360 +
            // angle otherwise. From 0 to 270 the sweep is 270, a large arc. From 200 to 100 the
            // angle is -100, a 260-degree sweep, also large.
            if (angle > 0)
            {
                isLargeArc = angle > 180;
            }
            else
            {
                isLargeArc = angle > -180;
            }
            ArcSegment segment = new ArcSegment { SweepDirection = SweepDirection.Clockwise, Size = new Size(XRadius, YRadius), Point = endPoint, IsLargeArc = isLargeArc};
            figure.Segments.Add(segment);
            ret.Figures.Add(figure);
            return ret;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Chord");
        }
    }
}
