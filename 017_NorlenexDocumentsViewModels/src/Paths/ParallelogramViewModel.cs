/*
 * Draws a parallelogram whose top and bottom edges are shifted against each other by the edit
 * point percentage, driven by the single top-edge handle of PathWithEditPointViewModel.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using Norlenex.Documents.Elements.Paths;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Input;
    using Norlenex.Documents.ViewModels;

    public class ParallelogramViewModel: PathWithEditPointViewModel
    {
        public ParallelogramViewModel(ParallelogramElement element,
            DocumentViewModel parent):base(element, parent)
        {
        }
        /// <summary>
        /// Narrows the base range [-0.99, 1.99] to [-0.99, 0.99], so at least 1% of the width stays
        /// on the top edge.
        /// </summary>
        public override double ActualEditPointPercent
        {
            get
            {
                if (this.Model.EditPointPercent < -0.99)
                {
                    return -0.99;
                }

                if (this.Model.EditPointPercent > 0.99)
                {
                    return 0.99;
                }

                return this.Model.EditPointPercent;
            }
        }

        protected override Geometry GetGeometry()
        {
            PathGeometry g = new PathGeometry();
            PathFigure p = new PathFigure
            {
                IsClosed = true
            };
            // Positive percentages cut the top edge from the left, and the bottom corners are the
            // top ones mirrored through the centre. With Width 100 and 0.25 the corners are
            // (25,0), (100,0), (75,H), (0,H); with -0.25 they are (0,0), (75,0), (100,H), (25,H),
            // so the slant reverses.
            var start = new Point(Width * this.ActualEditPointPercent, 0);
            var end = new Point(Width, 0);
            // Tests the unclamped value, which has the same sign as the clamped one.
            if (this.Model.EditPointPercent < 0)
            {
                start = new Point(0, 0);
                end = new Point(Width * (1 + this.ActualEditPointPercent), 0);
            }

            var bottomEnd = new Point(Width - start.X, Height);
            var bottomStart = new Point(Width - end.X, Height);


            p.StartPoint = start;
            p.Segments.Add(new LineSegment()
            {
                Point = end
            });
            p.Segments.Add(new LineSegment()
            {
                Point = bottomEnd
            });

            p.Segments.Add(new LineSegment()
            {
                Point = bottomStart
            });

            g.Figures.Add(p);
            return g;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Parallelogram");
        }
    }
}
