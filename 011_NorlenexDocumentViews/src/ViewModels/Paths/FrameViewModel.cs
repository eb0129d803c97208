/*
 * Draws a rectangular frame by excluding an inner rectangle from an outer one that measures
 * 2*XRadius by 2*YRadius.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using norlenex.util;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class FrameViewModel : PathWithInnerPartViewModel
    {
        public FrameViewModel(FrameElement element, DocumentViewModel parent) : base(element, parent)
        {
        }

        protected override Geometry GetGeometry()
        {
            CombinedGeometry combinedGeometry = new CombinedGeometry();
            combinedGeometry.GeometryCombineMode = GeometryCombineMode.Exclude;
            combinedGeometry.Geometry1 = new RectangleGeometry(new Rect(0, 0, XRadius*2, YRadius*2));
            // The inner rectangle is centred on (XRadius, YRadius) and sized by the inner radii.
            // It is added only when InnerScale is below 1; otherwise Geometry2 is left unset.
            if (InnerScale < 1)
            {
                combinedGeometry.Geometry2 = new RectangleGeometry(new Rect(XRadius - XInnerRadius, YRadius - YInnerRadius, XInnerRadius*2, YInnerRadius*2));
            }
            return combinedGeometry;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Frame", 0, 0);
        }
    }
}
