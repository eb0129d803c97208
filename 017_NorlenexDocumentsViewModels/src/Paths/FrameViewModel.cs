/*
 * Draws a rectangular frame: the full box minus a centred inner rectangle whose half-sizes are
 * XInnerRadius and YInnerRadius, so a lower inner scale gives a thicker border.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using Norlenex.Documents.Elements.Paths;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Norlenex.Documents.ViewModels;

    public class FrameViewModel : PathWithInnerPartViewModel
    {
        public FrameViewModel(FrameElement element, DocumentViewModel parent) :
            base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            CombinedGeometry g = new CombinedGeometry();
            g.GeometryCombineMode = GeometryCombineMode.Exclude;
            g.Geometry1 = new RectangleGeometry(
                new Rect(0, 0, this.XRadius * 2, this.YRadius * 2));
            // Tests the raw InnerScale rather than the clamped ActualInnerScale; at 1 or more no
            // hole is set. For a 100 by 60 box at 0.5 the hole starts at (25,15) and is 50 by 30.
            if (this.InnerScale < 1)
            {
                g.Geometry2 = new RectangleGeometry(
                    new Rect(
                        this.XRadius - this.XInnerRadius,
                        this.YRadius - this.YInnerRadius,
                        this.XInnerRadius * 2,
                        this.YInnerRadius * 2));
            }
            return g;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Frame");
        }
    }
}
