using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace VectorDrawing.Core
{
    /// <summary>
    /// Reads and writes pixels straight in locked bitmap memory. LockBits must come before any
    /// GetPixel or SetPixel call, and UnlockBits must follow, or the pointer is invalid or the
    /// bitmap stays locked.
    /// </summary>
    public class FastBitmapIO
    {
        public int Depth { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        Bitmap source = null;
        IntPtr Iptr = IntPtr.Zero;
        BitmapData bitmapData = null;

        public FastBitmapIO(Bitmap source)
        {
            this.source = source; 
        }

        /// <summary> 
        /// Lock bitmap data 
        /// </summary> 
        public void LockBits()
        {
            try
            {
                Width = source.Width;
                Height = source.Height;
                int PixelCount = Width * Height;
                Rectangle rect = new Rectangle(0, 0, Width, Height);
                // Depth is in bits per pixel. Only 8, 24 and 32 pass, so every pixel starts on a
                // whole byte.
                Depth = Image.GetPixelFormatSize(source.PixelFormat);

                if (Depth != 8 && Depth != 24 && Depth != 32)
                {
                    throw new ArgumentException("Only 8, 24 and 32 bpp images are supported.");
                }

                // Locks in the bitmap's own format so the byte layout read below is the stored
                // layout, with no conversion.
                bitmapData = source.LockBits(rect, ImageLockMode.ReadWrite, source.PixelFormat);
                Iptr = bitmapData.Scan0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> 
        /// Unlock bitmap data 
        /// </summary> 
        public void UnlockBits()
        {
            try
            {
                source.UnlockBits(bitmapData);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// There are no bounds checks: x must be in [0, Width) and y in [0, Height), or the read
        /// goes outside the locked buffer.
        /// </summary>
        public unsafe Color GetPixel(int x, int y)
        {
            //Here you GetPixel 
            unsafe
            {
                byte* PixelPtr = (byte*)(void*)Iptr;
                // Rows are Stride bytes apart, and Stride may be larger than Width * bytes per
                // pixel because of row padding, so Width cannot stand in for it.
                PixelPtr += bitmapData.Stride * y;
                // Byte offset within the row: for 24 bpp and x = 5, 24 * 5 / 8 = 15.
                PixelPtr += Depth * x / 8;
                Color clr = Color.Empty;

                if (Depth == 32)         // For 32 bpp get Red, Green, Blue and Alpha 
                {
                    // GDI+ stores 32 bpp pixels as B, G, R, A in memory, so the channel indexes
                    // run in reverse.
                    int a = PixelPtr[3];
                    int r = PixelPtr[2];
                    int g = PixelPtr[1];
                    int b = PixelPtr[0];
                    clr = Color.FromArgb(a,r,g,b);
                }
                else if (Depth == 24)   // For 24 bpp get Red, Green and Blue 
                {
                    int r = PixelPtr[2];
                    int g = PixelPtr[1];
                    int b = PixelPtr[0];
                    clr = Color.FromArgb(r, g, b);
                }
                else if (Depth == 8)    // For 8 bpp get color value (Red, Green and Blue values are the same) 
                {
                    // The raw byte is used as a grey level on all three channels, and any palette
                    // is ignored.
                    int c = PixelPtr[0];
                    clr = Color.FromArgb(c, c, c);
                }
                return clr;
            }
        }

        public unsafe void SetPixel(int x, int y, Color c)
        {
            //Here you SetPixel
            unsafe
            {
                byte* PixelPtr = (byte*)(void*)Iptr;
                PixelPtr += bitmapData.Stride * y;
                PixelPtr += Depth * x / 8;

                if (Depth == 32)         // For 32 bpp set Red, Green, Blue and Alpha 
                {
                    PixelPtr[3] = c.A;
                    PixelPtr[2] = c.R;
                    PixelPtr[1] = c.G;
                    PixelPtr[0] = c.B;
                }

                else if (Depth == 24)   // For 24 bpp set Red, Green and Blue 
                {
                    PixelPtr[2] = c.R;
                    PixelPtr[1] = c.G;
                    PixelPtr[0] = c.B;
                }

                else if (Depth == 8)    // For 8 bpp set color value (Red, Green and Blue values are the same) 
                {
                    // Only one byte exists per pixel at 8 bpp, so only the blue channel of the
                    // colour is stored.
                    PixelPtr[0] = c.B;
                }
            }
        }
    }
}
