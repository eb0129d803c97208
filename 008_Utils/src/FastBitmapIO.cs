/*
 * Reads and writes pixels of a Bitmap. It uses direct memory access for 8, 24 and 32 bpp formats,
 * and GDI+ GetPixel/SetPixel for any other format. Callers must call LockBits before GetPixel or
 * SetPixel and UnlockBits afterward, because the fast path dereferences the locked buffer and its
 * writes reach the bitmap once it is unlocked. The bitmap stays owned by the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
namespace Utils
{
    public class FastBitmapIO
    {
        Bitmap source = null;
        System.Drawing.Imaging.BitmapData bitmapData;
        public int Depth { get; private set; }
        /// <summary>
        /// Width and Height stay 0 until LockBits sets them.
        /// </summary>
        public int Width { get; private set; }
        public int Height { get; private set; }
        private bool _isFastIOEnabled;

        IntPtr Iptr = IntPtr.Zero;
        public FastBitmapIO(Bitmap source)
        {
            this.source = source;
            Depth = Image.GetPixelFormatSize(source.PixelFormat);
            // Depth and the fast-path flag are computed here and again in LockBits.
            _isFastIOEnabled = IsFastIOEnabled();
        }

        public void LockBits()
        {
            try
            {
                Width = source.Width;
                Height = source.Height;
                Rectangle rect = new Rectangle(0, 0, Width, Height);
                Depth = Image.GetPixelFormatSize(source.PixelFormat);
                _isFastIOEnabled = IsFastIOEnabled();
                // The buffer is locked ReadWrite in the bitmap's own format, giving the byte
                // layout the pixel methods expect. For other formats nothing is locked.
                if (_isFastIOEnabled)
                {
                    //bitmapData.Scan0 - Gets the address of the first pixel data in the bitmap.
                    bitmapData = source.LockBits(rect, ImageLockMode.ReadWrite, source.PixelFormat);
                    Iptr = bitmapData.Scan0;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public void UnlockBits()
        {
            try
            {
                // This only unlocks when LockBits actually locked, so for other formats it does
                // nothing.
                if (_isFastIOEnabled)
                {
                    source.UnlockBits(bitmapData);
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public unsafe Color GetPixel(int x, int y)
        {
            if (_isFastIOEnabled)
            {
                byte* ptr = (byte*)(void*)Iptr;
                // Same offset arithmetic as FastBitmap: Stride bytes per row, Depth/8 bytes per
                // pixel, with no bounds check.
                ptr = ptr + bitmapData.Stride * y;
                ptr = ptr + Depth * x / 8;
                Color result = Color.Empty;
                if (Depth == 32)
                {
                    // For 32 bpp get Red, Green, Blue and Alpha    
                    byte b = ptr[3];
                    int r = ptr[2];
                    int g = ptr[1];
                    int bb = ptr[0];
                    result = Color.FromArgb((int)b, r, g, bb);
                }
                else if (Depth == 24)
                {
                    // For 24 bpp get Red, Green and Blue
                    byte r2 = ptr[2];
                    int g = ptr[1];
                    int bbb = ptr[0];
                    result = Color.FromArgb(r2, g, bbb);
                }
                else if (Depth == 8)
                {
                    // For 8 bpp get color value (Red, Green and Blue values are the same)
                    byte b = ptr[0];
                    result = Color.FromArgb((int)b, (int)b, (int)b);
                }
                return result;
            }
            else
            {
                return source.GetPixel(x, y);
            }
        }
        /// <summary>
        /// 8, 24 and 32 are the only depths whose byte layout the pointer code handles.
        /// </summary>
        private bool IsFastIOEnabled()
        {
            return (this.Depth == 8 || this.Depth == 24 || this.Depth == 32);
        }

        public unsafe void SetPixel(int x, int y, Color c)
        {
            if (_isFastIOEnabled)
            {
                byte* ptr = (byte*)(void*)Iptr;
                ptr = ptr + bitmapData.Stride * y;
                ptr = ptr + Depth * x / 8;
                // At 32 bpp the colour is written in blue, green, red, alpha byte order.
                if (Depth == 32)
                {
                    // For 32 bpp set Red, Green, Blue and Alpha
                    ptr[3] = c.A;
                    ptr[2] = c.R;
                    ptr[1] = c.G;
                    ptr[0] = c.B;
                    return;
                }
                if (Depth == 24)
                {
                    // For 24 bpp set Red, Green and Blue
                    ptr[2] = c.R;
                    ptr[1] = c.G;
                    ptr[0] = c.B;
                    return;
                }
                // At 8 bpp a single byte is written, and it takes the colour's blue component.
                if (Depth == 8)
                {
                    // For 8 bpp set color value (Red, Green and Blue values are the same)
                    ptr[0] = c.B;
                    return;
                }
            }
            else
            {
                source.SetPixel(x, y, c);
            }
        }
    }
}
