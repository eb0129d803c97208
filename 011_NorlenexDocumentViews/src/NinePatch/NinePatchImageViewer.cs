using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace Norlenex.Document.Views.NinePatch
{
    /// <summary>
    /// Draws a nine-patch image over its whole size: the corners keep their size, the edges
    /// stretch along their side and the centre stretches both ways. NinePatchPadding gives the
    /// widths of the fixed borders in image pixels.
    /// </summary>
    public class NinePatchImageViewer : Control
    {
        public static readonly StyledProperty<Bitmap> OriginalImageProperty =
            AvaloniaProperty.Register<NinePatchImageViewer, Bitmap>(nameof(OriginalImage));

        public static readonly StyledProperty<Thickness> NinePatchPaddingProperty =
            AvaloniaProperty.Register<NinePatchImageViewer, Thickness>(nameof(NinePatchPadding));

        static NinePatchImageViewer()
        {
            // A change to either property redraws the control.
            AffectsRender<NinePatchImageViewer>(OriginalImageProperty, NinePatchPaddingProperty);
        }

        public Bitmap OriginalImage
        {
            get => GetValue(OriginalImageProperty);
            set => SetValue(OriginalImageProperty, value);
        }

        public Thickness NinePatchPadding
        {
            get => GetValue(NinePatchPaddingProperty);
            set => SetValue(NinePatchPaddingProperty, value);
        }

        public override void Render(DrawingContext context)
        {
            var image = OriginalImage;
            if (image == null)
                return;
            var size = image.Size;
            var p = NinePatchPadding;
            // These are the cut lines in the image, with each border measured from its edge. A
            // 30-pixel-wide image with Left 10 and Right 10 gives 0, 10, 20, 30.
            double[] sourceX = { 0, p.Left, size.Width - p.Right, size.Width };
            double[] sourceY = { 0, p.Top, size.Height - p.Bottom, size.Height };
            // These are the same cuts on the control, so the corners keep their pixel size and
            // only the middle band grows. A 100-wide control gives 0, 10, 90, 100.
            double[] targetX = { 0, p.Left, Bounds.Width - p.Right, Bounds.Width };
            double[] targetY = { 0, p.Top, Bounds.Height - p.Bottom, Bounds.Height };
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    var source = new Rect(sourceX[column], sourceY[row], sourceX[column + 1] - sourceX[column], sourceY[row + 1] - sourceY[row]);
                    var target = new Rect(targetX[column], targetY[row], targetX[column + 1] - targetX[column], targetY[row + 1] - targetY[row]);
                    // This skips empty or inverted cells, such as a zero border or a control
                    // narrower than Left + Right, which makes the middle width negative.
                    if (source.Width > 0 && source.Height > 0 && target.Width > 0 && target.Height > 0)
                    {
                        context.DrawImage(image, source, target);
                    }
                }
            }
        }
    }
}
