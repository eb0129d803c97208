/*
 * Draws a parallelogram whose top edge is shifted sideways by an edit-point percentage of the
 * width. The bottom edge mirrors the top through the centre, so opposite sides stay parallel. The
 * base class turns a dragged edit point into the stored percentage; this class tightens its clamp
 * and builds a closed four-corner figure from it.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class ParallelogramViewModel : PathWithEditPointViewModel
    {
        public ParallelogramViewModel(ParallelogramElement element, DocumentViewModel parent) : base(element, parent)
        {
        }

        /// <summary>
        /// Allows −0.99 to 0.99 instead of the base upper bound of 1.99, so the top and bottom
        /// edges each keep at least 1% of the width.
        /// </summary>
        public override double ActualEditPointPercent
        {
            get
            {
                if (Model.EditPointPercent < -0.99)
                {
                    return -0.99;
                }
                if (Model.EditPointPercent > 0.99)
                {
                    return 0.99;
                }
                return Model.EditPointPercent;
            }
        }

        /// <summary>
        /// 获取平行四边形图形
        /// </summary>
        /// <returns></returns>
        protected override Geometry GetGeometry()
        {
            PathGeometry pathGeometry = new PathGeometry();

            var figure = new PathFigure()
            {
                IsClosed = true,
            };

            //根据编辑点的位置，确定平行四边形顶部线的位置
            Point startPoint = new Point(Width * ActualEditPointPercent, 0);
            Point endPoint = new Point(Width, 0);
            // A negative percent anchors the top edge at the left and shortens it from the right.
            // For Width 100 and p 0.25: top (25,0)–(100,0), bottom (75,H)–(0,H). For p −0.25: top
            // (0,0)–(75,0), bottom (100,H)–(25,H). The test reads the raw model value, which has
            // the same sign as the clamped one.
            if (Model.EditPointPercent < 0)
            {
                startPoint = new Point(0, 0);
                endPoint = new Point(Width * (1 + ActualEditPointPercent), 0);
            }

            // The bottom corners mirror the top ones as x → Width − x, which keeps both slanted
            // sides parallel. The closed figure returns from bottomEndPoint to startPoint.
            Point bottomStartPoint = new Point(Width - startPoint.X, Height);
            Point bottomEndPoint = new Point(Width - endPoint.X, Height);

            figure.StartPoint = startPoint;
            figure.Segments.Add(new LineSegment { Point = endPoint });
            figure.Segments.Add(new LineSegment { Point = bottomStartPoint });
            figure.Segments.Add(new LineSegment { Point = bottomEndPoint });


            pathGeometry.Figures.Add(figure);


            return pathGeometry;
        }


        public override Avalonia.Input.Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Parallelogram", 0, 0);
        }
    }
}
