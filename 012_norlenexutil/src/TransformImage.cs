/*
 * Wraps another IImage and presents it shifted by an offset and turned in quarter steps,
 * forwarding each lookup to the wrapped image. It also measures how many rows remain once blank
 * rows at the bottom are trimmed. It takes ownership of the wrapped image and disposes it.
 */
using System;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace norlenex.Util
{
    public class TransformImage : IImage, IDisposable
    {
        protected IImage _baseImage;

        public TransformImage(IImage image)
        {
            // Width and Height start as the wrapped image's size and are not adjusted for
            // Direction or the offsets; callers set them when those change.
            _baseImage = image;
            Width = image.Width;
            Height = image.Height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public ImageDirection Direction { get; set; }

        public Color GetColor(int x, int y)
        {
            if (x < OffsetX || x >= Width || y < OffsetY || y >= Height)
            {
                return Colors.Transparent;
            }

            int _x = x - OffsetX;
            int _y = y - OffsetY;
            int rotateX = _x;
            int rotateY = _y;
            // Example: with Rotate180 over a 100 by 50 image, output (0, 0) after the offset reads
            // (99, 49) from the wrapped image.
            switch (Direction)
            {
                case ImageDirection.Rotate90:
                    rotateX = _y;
                    rotateY = _baseImage.Height - 1 - _x;
                    break;
                case ImageDirection.Rotate180:
                    rotateX = _baseImage.Width - 1 - _x;
                    rotateY = _baseImage.Height - 1 - _y;
                    break;
                case ImageDirection.Rotate270:
                    rotateX = _baseImage.Width - 1 - _y;
                    rotateY = _x;
                    break;
            }

            return _baseImage.GetColor(rotateX, rotateY);
        }

        public virtual int ActualHeight
        {
            get
            {
                // Scans rows from the bottom and stops at the first row with a non-blank pixel.
                // With Height 50 and the last five rows blank the result is 45, and an all-blank
                // image gives 0. Every get repeats the full scan through GetColor.
                int height = Height;
                int actualHeight = height;
                bool isGetHeight = false;
                for (int y = 0; y < height; ++y)
                {
                    int row = height - y - 1;
                    for (int x = 0; x < Width; ++x)
                    {
                        var color = GetColor(x, row);
                        if (!IsEmpty(color))
                        {
                            isGetHeight = true;
                            break;
                        }
                    }

                    if (isGetHeight)
                    {
                        break;
                    }
                    else
                    {
                        actualHeight--;
                    }
                }

                return actualHeight;
            }
        }

        /// <summary>
        /// 判断颜色是否为空白
        /// </summary>
        private bool IsEmpty(Color color)
        {
            // Blank means fully transparent, or pure white at any non-zero alpha.
            return (color.A == 0) || (color.A!=0 && color.R == 255 && color.G == 255 && color.B == 255);
        }

        public void Dispose()
        {
            _baseImage.Dispose();
        }

        public Bitmap ToBitmap()
        {
            RenderTargetBitmap bitmap = new RenderTargetBitmap(new Avalonia.PixelSize(Width, Height));
            FastBitmapIO fb = new FastBitmapIO(bitmap);
            // The buffer is locked before the loop because SetPixel drops writes on an unlocked
            // buffer.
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
