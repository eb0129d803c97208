/*
 * Gives read-only, pointer-based pixel access to a Bitmap as an ImageBase, so the base class's
 * offset and rotation mapping sits on top of direct memory reads. The constructor locks the whole
 * bitmap and keeps it locked until Dispose. Dispose unlocks it and also disposes the bitmap, so
 * the instance takes ownership of the bitmap passed in.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Security.Cryptography;
namespace Utils
{
    public class FastBitmap : ImageBase
    {
        private BitmapData _bitmapData;
        private Bitmap _source;
        private int _depth;
        private IntPtr _startPosition = IntPtr.Zero;

        public FastBitmap(Bitmap bitmap)
        {
            _source = bitmap;
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            _bitmapData = _source.LockBits(rect, ImageLockMode.ReadOnly, _source.PixelFormat);
            _depth = Image.GetPixelFormatSize(_source.PixelFormat);
            _startPosition = _bitmapData.Scan0;
            OriginalWidth = _source.Width;
            OriginalHeight = _source.Height;
        }

        public override unsafe Color GetOriginalColor(int x, int y)
        {
            try
            {
                // The byte address of pixel (x, y) is Stride bytes per row plus depth/8 bytes per
                // pixel. At 24 bpp, x = 5 and y = 2 land at Stride*2 + 15. Coordinates are not
                // range-checked here; GetColor in ImageBase only passes ones inside the original
                // size.
                byte* ptr = (byte*)(void*)_startPosition;
                ptr += _bitmapData.Stride * y;
                ptr += _depth * x / 8;
                Color result = Color.Empty;
                // Pixel bytes are stored blue first, so ptr[0] is blue and ptr[2] is red.
                if (_depth == 32)
                {
                    // For 32 bpp get Red, Green, Blue and Alpha
                    byte b = ptr[3];
                    int r = ptr[2];
                    int g = ptr[1];
                    int bb = ptr[0];
                    result = Color.FromArgb(b, r, g, bb);
                }
                else if (_depth == 24)
                {
                    // For 24 bpp get Red, Green and Blue
                    byte r2 = ptr[2];
                    int g = ptr[1];
                    int bbb = ptr[0];
                    result = Color.FromArgb(r2, g, bbb);
                }
                else if (_depth == 8)
                {
                    // For 8 bpp get color value (Red, Green and Blue values are the same)
                    byte b = ptr[0];
                    result = Color.FromArgb(b, b, b);
                }
                // Depths other than 8, 24 and 32 return Color.Empty.
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is logged and yields Transparent.
                LogUtil.Log(ex);
            }
            return Color.Transparent;
        }

        public override void Dispose()
        {
            try
            {
                base.Dispose();
                _source.UnlockBits(_bitmapData);
                _source.Dispose();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }
    }
}
