/*
 * Layers another offset and rotation over any IImage, forwarding each sampled pixel to the wrapped
 * image after mapping the coordinate. Unlike ImageBase, Width and Height are copied from the
 * wrapped image once and can be set freely, and Direction does not swap them. The class also
 * measures how tall the content is by ignoring empty rows at the bottom.
 */
using System.Drawing;
namespace Utils
{
    public class TransformImage : IImage
    {
        protected IImage _baseImage;
        public TransformImage(IImage image)
        {
            _baseImage = image;
            // This is a snapshot, so later size changes of the wrapped image are not followed.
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
                return Color.Transparent;
            }

            // 去掉偏移
            int x0 = x - OffsetX;
            int y0 = y - OffsetY;

            // 旋转
            int realX = x0;
            int realY = y0;
            switch (Direction)
            {
                case ImageDirection.Rotate90:
                    // Rotation uses the wrapped image's own Width and Height, which already
                    // include any offset it applies itself.
                    realX = y0;
                    realY = _baseImage.Height - 1 - x0;
                    break;

                case ImageDirection.Rotate180:
                    realX = _baseImage.Width - 1 - x0;
                    realY = _baseImage.Height - 1 - y0;
                    break;

                case ImageDirection.Rotate270:
                    realX = _baseImage.Width - 1 - y0;
                    realY = x0;
                    break;
            }

            return _baseImage.GetColor(realX, realY);
        }

        /// <summary>
        /// 实际高度
        /// </summary>
        public virtual int ActualHeight
        {
            get
            {
                // Counts fully empty rows from the bottom up and subtracts them: with Height 100
                // and the last 20 rows empty, the result is 80. An image with no content gives 0.
                int heightAll = Height;
                int heightReal = heightAll;
                bool isReal = false;
                //从底部往上循环行
                for (var j = 0; j < heightAll; j++)
                {
                    int h = heightAll - j - 1;
                    //从左往右循环列
                    for (var i = 0; i < Width; i++)
                    {
                        //如果是空白图片 实际高度需要减去j
                        var color = GetColor(i, h);
                        if (!IsEmpty(color))
                        {
                            isReal = true;
                            break;
                        }
                    }
                    if (isReal)
                    {
                        break;
                    }
                    heightReal -= 1;
                }
                return heightReal;
            }
        }

        private bool IsEmpty(Color color)
        {
            // A pixel is empty when its alpha is 0, or when its RGB is pure white whatever its
            // alpha.
            return color.A == 0 || (color.R == 0xFF && color.G == 0xFF && color.B == 0xFF);
        }

        public void Dispose()
        {
            // Disposing this wrapper also disposes the wrapped image, so the wrapper owns it.
            _baseImage.Dispose();
        }

        public Bitmap ToBitmap()
        {
            // Renders Width by Height output pixels through GetColor into a 32 bpp ARGB bitmap,
            // the same way ImageBase.ToBitmap does.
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
