/*
 * Builds a crescent from arcs between the top and bottom midpoints. An outer counterclockwise arc
 * is sized by XRadius and YRadius. When InnerScale is below 1, an inner clockwise arc of width
 * XInnerRadius runs back to the start.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class CrescentViewModel : PathWithInnerPartViewModel
    {

        public CrescentViewModel(CrescentElement element, DocumentViewModel parent)
            : base(element, parent)
        {
        }

        #region 重写基类方法

        protected override System.Windows.Media.Geometry GetGeometry()
        {
            // 生成Geometry对象
            var geometry = new PathGeometry();
            var figure = new PathFigure();
            // With InnerScale of 1 or more, only the outer arc is drawn and the figure stays open.
            figure.IsClosed = this.InnerScale < 1;
            figure.StartPoint = new Point(this.Width / 2, 0);
            figure.Segments.Add(new ArcSegment()
            {
                Point = new Point(this.Width / 2, this.Height),
                Size = new Size(XRadius, YRadius),
                SweepDirection = SweepDirection.Counterclockwise,
            });
            if (this.InnerScale < 1)
            {
                figure.Segments.Add(new ArcSegment
                {
                    Point = new Point(this.Width / 2, 0),
                    Size = new Size(this.XInnerRadius, this.YRadius),
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = false,
                });
            }
            geometry.Figures.Add(figure);
            return geometry;
        }

        #endregion

        /// <summary>
        /// The cursor is looked up by the fixed key "Crescent".
        /// </summary>
        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Crescent");
        }
    }
}
