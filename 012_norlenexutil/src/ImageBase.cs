/*
 * Abstract base for images that are read pixel by pixel with an offset and a quarter-turn rotation
 * applied. Subclasses supply the unrotated pixels through GetOriginalColor, together with their
 * size. Width, Height and GetColor translate output coordinates back into that space, and ToBitmap
 * walks every output pixel through GetColor.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;

namespace norlenex.Util
{
    public abstract class ImageBase : IImage, IDisposable
    {
        public abstract Color GetOriginalColor(int x, int y);

        public virtual int OriginalWidth { get; protected set; }
        public virtual int OriginalHeight { get; protected set; }
        /// <summary>
        /// Example: a 100 by 50 image rotated 90 degrees with OffsetX 10 reports a width of 50 + 10
        /// = 60.
        /// </summary>
        public virtual int Width
        {
            get
            {
                var width = OriginalWidth;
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
                var height = OriginalHeight;
                if (Direction == ImageDirection.Rotate90 || Direction == ImageDirection.Rotate270)
                {
                    height = OriginalWidth;
                }

                return height + OffsetY;
            }
        }
        public virtual int ActualHeight => Height;
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public ImageDirection Direction { get; set; }

        public virtual void Dispose() { }

        public Color GetColor(int x, int y)
        {
            // The OffsetX by OffsetY band at the left and top is transparent, as is anything at or
            // past Width or Height.
            if (x < OffsetX || x >= Width || y < OffsetY || y >= Height)
            {
                return Colors.Transparent;
            }

            int _x = x - OffsetX;
            int _y = y - OffsetY;
            int rotateX = _x;
            int rotateY = _y;
            // Example: with Rotate90 and OriginalHeight 50, output (0, 0) after the offset reads
            // original (0, 49). Any other direction leaves the coordinates unchanged.
            switch (Direction)
            {
                case ImageDirection.Rotate90:
                    rotateX = _y;
                    rotateY = OriginalHeight - 1 - _x;
                    break;
                case ImageDirection.Rotate180:
                    rotateX = OriginalWidth - 1 - _x;
                    rotateY = OriginalHeight - 1 - _y;
                    break;
                case ImageDirection.Rotate270:
                    rotateX = OriginalWidth - 1 - _y;
                    rotateY = _x;
                    break;
            }

            return GetOriginalColor(rotateX, rotateY);
        }

        public Bitmap ToBitmap()
        {
            RenderTargetBitmap bitmap = new RenderTargetBitmap(new Avalonia.PixelSize(Width, Height));
            FastBitmapIO fb = new FastBitmapIO(bitmap);
            // SetPixel ignores writes unless the buffer is locked, so the loop runs between
            // LockBits and UnlockBits.
            fb.LockBits();
            for (int y = 0; y < bitmap.Size.Height; y++)
            {
                for (int x = 0; x < bitmap.Size.Width; x++)
                {
                    var color = GetColor(x, y);
                    fb.SetPixel(x, y, color);
                }
            }
            fb.UnlockBits();

            return bitmap;
        }
    }
}
