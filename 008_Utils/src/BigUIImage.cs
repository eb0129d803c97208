/*
 * Renders a WPF element to raster pixels tile by tile and answers per-pixel color queries from
 * those tiles. The constructor sizes the image from the element's actual size divided by Scale,
 * allocates a grid of 1024-pixel tiles and fills it at once. BuildFragments fills each cell
 * through GetImage and wraps the result in a FastBitmap. GetOriginalColor maps a pixel to its
 * tile, and Dispose releases every tile.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Drawing;
namespace Utils
{
    /// <summary>
    /// Big image produced by user control
    /// Had limitation by size of memory
    /// </summary>
    public class BigUIImage:ImageBase
    {
        private FastBitmap[,] _fragmentsMatrix = null;

        public BigUIImage(FrameworkElement element,double scale = 1.0)
        {
            Scale = scale;

            // Example: ActualWidth 2500 with Scale 1 gives width 2500 and ceil(2500/1024) = 3
            // columns. Scale 2 halves the width to 1250, which needs 2 columns.
            double width = Math.Ceiling(element.ActualWidth / Scale);
            double height = Math.Ceiling(element.ActualHeight / Scale);
            Element = element;
            FragmentSize = 1024;
            OriginalWidth = (int)width;
            OriginalHeight = (int)height;
            int cols = (int)Math.Ceiling(width / FragmentSize);
            int rows = (int)Math.Ceiling(height / FragmentSize);
            _fragmentsMatrix = new FastBitmap[cols,rows];
            BuildFragments();
        }



        public double Scale { get; protected set; }

        protected virtual void BuildFragments()
        {
            int width = OriginalWidth;
            int height = OriginalHeight;
            int dx = _fragmentsMatrix.GetLength(0);
            int dy = _fragmentsMatrix.GetLength(1);
            for(int x =0;x<dx;x++)
            {
                for(int y =0;y<dy;y++)
                {
                    int offsetX = x * FragmentSize;
                    int offsetY = y * FragmentSize;
                    int w = FragmentSize;
                    int h = FragmentSize;
                    // Edge tiles are clipped so no tile reaches past the image: for width 2500,
                    // the column at offsetX 2048 gets w = 452.
                    if (offsetX + w > width) w = width - offsetX;
                    if (offsetY + h > height) h= height - offsetY;

                    Bitmap partBitmap = GetImage(offsetX, offsetY, w, h);
                    _fragmentsMatrix[x, y] = new FastBitmap(partBitmap);
                }
            }

        }


        protected virtual Bitmap GetImage(int x, int y,int width,int height)
        {
            double leftOffset = x * Scale;
            double topOffset = y * Scale;

            using (MemoryStream stream = new MemoryStream())
            {
                // A DPI of 96 / Scale makes each pixel span Scale device-independent units. This
                // matches the offsets above, where tile pixel x lands at element position x *
                // Scale.
                RenderTargetBitmap rtg = new RenderTargetBitmap(width ,height , 96 / this.Scale, 96 / this.Scale, PixelFormats.Pbgra32);

                Canvas canvas = new Canvas();
                canvas.Width = width;
                canvas.Height = height;
                canvas.Children.Add(this.Element);

                // Shifting the element left and up moves the tile's region to the origin of the
                // render target.
                Canvas.SetLeft(Element, -leftOffset);
                Canvas.SetTop(Element, -topOffset);

                canvas.Arrange(new Rect(0, 0,width, height));
                canvas.UpdateLayout();


                rtg.Render(canvas);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtg));

                encoder.Save(stream);
                // Detaches the element so the next tile's canvas can take it, since a WPF element
                // can have only one parent.
                canvas.Children.Clear();

                using (Bitmap source = new Bitmap(stream))
                {
                    // The copy no longer depends on the memory stream, which is disposed as this
                    // method returns.
                    return new Bitmap(source);
                }
            }

        }
        /// <summary>
        /// Size of one fragment
        /// </summary>
        public int FragmentSize { get; protected set; }
        /// <summary>
        /// Element
        /// </summary>
        public FrameworkElement Element { get; protected set; }

        public override System.Drawing.Color GetOriginalColor(int x, int y)
        {
            // Example: x = 2100 gives tile column 2 and local x 52.
            int sx = (int)Math.Floor(x / (double)FragmentSize);
            int sy = (int)Math.Floor(y / (double)FragmentSize);
            int offsetX = x % FragmentSize;
            int offsetY = y % FragmentSize;
            if (_fragmentsMatrix == null) return new System.Drawing.Color();
            System.Drawing.Color color =  _fragmentsMatrix[sx, sy].GetOriginalColor(offsetX, offsetY);
            return color;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_fragmentsMatrix == null) return;
            int dx = _fragmentsMatrix.GetLength(0);
            int dy = _fragmentsMatrix.GetLength(1);
            for (int x = 0; x < dx; x++)
            {
                for (int y = 0; y < dy; y++)
                {
                    _fragmentsMatrix[x, y].Dispose();
                }
            }
            // With the grid nulled, a second Dispose returns early, and GetOriginalColor returns
            // the default, empty Color.
            _fragmentsMatrix = null;
        }

    }
}
