/*
 * Draws a pie slice: an elliptical arc from the start angle to the end angle, closed by lines
 * through the center of the element box.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 扇区的ViewModel层
    /// </summary>
    public class SectorViewModel : ArcViewModel
    {
        /// <summary>
        /// 初始化<see cref="SectorViewModel"/>的新实例
        /// </summary>
        public SectorViewModel(SectorElement element, DocumentViewModel parent)
            : base(element, parent)
        {
        }

        /// <summary>
        /// 获取<see cref="Norlenex.Documents.ViewModels.Paths.ArcViewModel"/>所绘制的路径
        /// </summary>
        /// <returns>表示图形的<see cref="Geometry"/>.</returns>
        protected override Geometry GetGeometry()
        {
            PathGeometry result = new PathGeometry();

            PathFigure figure = new PathFigure();
            figure.IsClosed = true;

            Point center = new Point(Width / 2.0, Height / 2.0);
            // Angles run clockwise from the top: 0 gives (cx, cy - YRadius) and 90 gives (cx +
            // XRadius, cy).
            Point start = new Point(center.X + XRadius * Math.Sin(StartAngleR), center.Y - YRadius * Math.Cos(StartAngleR));
            Point end = new Point(center.X + XRadius * Math.Sin(EndAngleR), center.Y - YRadius * Math.Cos(EndAngleR));
            figure.StartPoint = start;

            // The sweep is always clockwise, so the large-arc flag depends on how far clockwise
            // the end lies. A difference of 90 gives false and 270 gives true. A difference of -90
            // means 270 clockwise and gives true, while -270 means 90 clockwise and gives false.
            double angle = EndAngle - StartAngle;
            bool largeArc = false;
            if (angle > 0)
            {
                largeArc = angle > 180;
            }
            else
            {
                largeArc = angle > -180;
            }

            ArcSegment arc = new ArcSegment
            {
                SweepDirection = SweepDirection.Clockwise,
                Size = new Size(XRadius, YRadius),
                Point = end,
                IsLargeArc = largeArc
            };
            figure.Segments.Add(arc);
            // After the arc a line returns to the center, and IsClosed draws the last edge back to
            // the start.
            figure.Segments.Add(new LineSegment { Point = center });

            result.Figures.Add(figure);
            return result;
        }
    }
}
