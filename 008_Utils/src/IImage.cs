/*
 * Defines an image that can be sampled pixel by pixel with an offset and a rotation applied.
 * ImageBase supplies that mapping for sources that only read pixels in their original orientation.
 * Its GetColor turns an output coordinate into an original one and calls GetOriginalColor, which
 * subclasses implement. ToBitmap samples every output pixel into a new bitmap through
 * FastBitmapIO.
 */
using System;
using System.Drawing;
namespace Utils
{
    public interface IImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        int OffsetX { get; set; }
        int OffsetY { get; set; }
        ImageDirection Direction { get; set; }
        Color GetColor(int x, int y);
    }

    public abstract class ImageBase : IImage
    {
        public virtual int OriginalWidth { get; protected set; }
        public virtual int OriginalHeight { get; protected set; }
        public virtual int Width
        {
            get
            {
                int width = OriginalWidth;
                // Quarter turns swap the original width and height. The offset then adds an empty
                // margin on the left.
                if (Direction == ImageDirection.Rotate90 || Direction == ImageDirection.Rotate270)
                {
                    width = OriginalHeight;
                }
                return width + OffsetX;
            }
        }
        public virtual int Height
        {
            get
            {
                int height = OriginalHeight;
                if (Direction == ImageDirection.Rotate90 || Direction == ImageDirection.Rotate270)
                {
                    height = OriginalWidth;
                }
                return height + OffsetY;
            }
        }
        /// <summary>
        /// 实际高度
        /// </summary>
        public virtual int ActualHeight
        {
            get
            {
                return Height;
            }
        }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public ImageDirection Direction { get; set; }

        /// <summary>
        /// Nothing to release here; FastBitmap overrides this.
        /// </summary>
        public virtual void Dispose()
        {

        }

        public Color GetColor(int x, int y)
        {
            // Positions inside the offset margin or past the far edge return Transparent; Width
            // and Height already include the offset.
            if (x < OffsetX || x >= Width || y < OffsetY || y >= Height)
            {
                return Color.Transparent;
            }

            int x0 = x - OffsetX;
            int y0 = y - OffsetY;

            int orignalX = x0;
            int orignalY = y0;
            switch (Direction)
            {
                // Example for a 4x3 original rotated 90: the output is 3 wide and 4 high, and
                // output (0, 0) reads original (0, 2), the bottom-left pixel.
                case ImageDirection.Rotate90:
                    orignalX = y0;
                    orignalY = OriginalHeight - 1 - x0;
                    break;

                case ImageDirection.Rotate180:
                    orignalX = OriginalWidth - 1 - x0;
                    orignalY = OriginalHeight - 1 - y0;
                    break;

                case ImageDirection.Rotate270:
                    // For the same 4x3 original rotated 270, output (0, 0) reads original (3, 0),
                    // the top-right pixel.
                    orignalX = OriginalWidth - 1 - y0;
                    orignalY = x0;
                    break;
            }

            return GetOriginalColor(orignalX, orignalY);
        }

        public abstract Color GetOriginalColor(int x, int y);

        public Bitmap ToBitmap()
        {
            // new Bitmap(w, h) is 32 bpp ARGB, so FastBitmapIO takes its pointer path and
            // transparent margins keep alpha 0.
            Bitmap bitmap = new Bitmap(Width, Height);
            FastBitmapIO fio = new FastBitmapIO(bitmap);
            fio.LockBits();
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    Color color = GetColor(x, y);
                    fio.SetPixel(x, y, color);
                }
            }
            fio.UnlockBits();
            return bitmap;
        }
    }
}
