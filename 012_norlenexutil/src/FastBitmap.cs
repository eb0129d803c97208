/*
 * Two pixel helpers for Avalonia bitmaps. FastBitmap copies a bitmap's pixels once into a managed
 * BGRA array in its constructor, then answers per-pixel colour lookups from that copy. It inherits
 * its offset and rotation handling from ImageBase. FastBitmapIO instead keeps its own
 * premultiplied BGRA WriteableBitmap and reads or writes pixels directly through a framebuffer
 * pointer, which exists only between LockBits and UnlockBits.
 */
using System;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Media;
using Avalonia.Platform;

namespace norlenex.Util
{
    public class FastBitmap : ImageBase
    {
        /// <summary>
        /// Stays null when the bitmap is null or Rgb565, and lookups then never index it because
        /// the coordinates are out of range or _depth is 0.
        /// </summary>
        private readonly byte[] _pixelData; // 缓存的像素数据（BGRA格式）
        private readonly int _width;
        private readonly int _height;
        private readonly int _stride;
        private readonly int _depth;

        /// <summary>
        /// 原始图像宽度（像素）
        /// </summary>
        public override int OriginalWidth => _width;
        /// <summary>
        /// 原始图像高度（像素）
        /// </summary>
        public override int OriginalHeight => _height;
      
        public unsafe FastBitmap(Bitmap bitmap)
        {
            if (bitmap == null) return;

            _width = bitmap.PixelSize.Width;
            _height = bitmap.PixelSize.Height;

            // 获取像素格式
            var format = bitmap.Format;
            if (format == PixelFormat.Bgra8888)
            {
                _depth = 32; // 4通道（B,G,R,A）
            }
            else if (format == PixelFormat.Rgb565)
            {
                // Rgb565 leaves _depth at 0, so every in-range lookup falls through to
                // Transparent.
                return;
            }
            else
            {
                // Any other format is copied at four bytes per pixel without conversion, apart
                // from the Rgba8888 reorder below.
                _depth = 32; // 默认32位
            }

            // Example: a 10-pixel-wide image gives a stride of 40 bytes, and the buffer holds 40 *
            // height bytes, which is exactly the size CopyPixels is told it may fill.
            _stride = _width * (_depth / 8);
            _pixelData = new byte[_stride * _height];

            // 直接从Bitmap内存复制像素数据
            var srcRect = new PixelRect(0, 0, _width, _height);
            // The array is pinned so its address stays fixed while CopyPixels writes into it.
            fixed (byte* dest = _pixelData)
            {
                bitmap.CopyPixels(
                    srcRect,
                    (nint)dest,
                    _pixelData.Length,
                    _stride
                );
            }

            // RGBA sources are reordered so lookups can read B, G, R, A.
            if (format == PixelFormat.Rgba8888)
            {
                // Swaps the first and third byte of every 4-byte pixel, turning R,G,B,A into
                // B,G,R,A. The i + 3 bound stops before any partial trailing group.
                for (int i = 0; i + 3 < _pixelData.Length; i += 4)
                {
                    byte t = _pixelData[i];
                    _pixelData[i] = _pixelData[i + 2];
                    _pixelData[i + 2] = t;
                }
            }
        }

        //获取原始色值(无旋转)
        public override Color GetOriginalColor(int x, int y)
        {
            try
            {
                // These coordinates are in the unrotated image; ImageBase.GetColor maps offset and
                // rotated positions onto them first.
                if (x < 0 || x >= _width || y < 0 || y >= _height)
                {
                    return Colors.Transparent;
                }

                // 计算像素偏移量
                int offset = y * _stride + x * (_depth / 8);

                // 32位BGRA格式解析
                if (_depth == 32)
                {
                    // Example: at width 10, pixel (3, 2) starts at 2 * 40 + 3 * 4 = 92, and bytes
                    // 92 to 95 are read as B, G, R, A.
                    byte B = _pixelData[offset];
                    byte G = _pixelData[offset + 1];
                    byte R = _pixelData[offset + 2];
                    byte A = _pixelData[offset + 3];
                    return Color.FromArgb(A, R, G, B);
                }
                // 24位RGB格式解析
                else if (_depth == 24)
                {
                    byte B = _pixelData[offset];
                    byte G = _pixelData[offset + 1];
                    byte R = _pixelData[offset + 2];

                    return Color.FromArgb(255, R, G, B);
                }
                return Colors.Transparent;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as a transparent pixel rather than thrown.
                Log.Error($"Error: {ex}");
            }
            return Colors.Transparent;
        }

        public override void Dispose()
        {
            // The pixel data is a managed array, so nothing else is released here.
            GC.SuppressFinalize(this);
        }
    }

    public class FastBitmapIO : IDisposable
    {
        private WriteableBitmap _writeableBitmap;
        private ILockedFramebuffer _lockedBuffer;
        private IntPtr _scan0;
        private bool _isLocked;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Depth { get; private set; } = 32; // 固定32位BGRA

        public FastBitmapIO(Bitmap source) : base()
        {
            // The copy is always Bgra8888 with premultiplied alpha, whatever the source format, so
            // the pointer arithmetic below can assume four bytes per pixel in B, G, R, A order.
            _writeableBitmap = new WriteableBitmap(
                source.PixelSize,
                source.Dpi,
                Avalonia.Platform.PixelFormat.Bgra8888,//图像格式转化为Bgra8888模式
                Avalonia.Platform.AlphaFormat.Premul
            );

            using (var dest = _writeableBitmap.Lock())
            {
                var rect = new PixelRect(
                    0, 0,
                    source.PixelSize.Width,
                    source.PixelSize.Height
                );
                // The byte count is the locked buffer's row size times the height, and rows are
                // written RowBytes apart to match the framebuffer layout.
                source.CopyPixels(rect,dest.Address,dest.RowBytes * source.PixelSize.Height,dest.RowBytes);
                // The conversion runs on the copied bytes while the lock from Lock is still held.
                ToPremulBgra(dest, source.PixelSize.Width, source.PixelSize.Height,
                    source.Format == PixelFormat.Rgba8888,
                    source.AlphaFormat == AlphaFormat.Unpremul);
            }

            Width = _writeableBitmap.PixelSize.Width;
            Height = _writeableBitmap.PixelSize.Height;
        }

        private static unsafe void ToPremulBgra(ILockedFramebuffer dest, int width, int height, bool swap, bool premul)
        {
            // Sources that are neither Rgba8888 nor unpremultiplied are left exactly as copied.
            if (!swap && !premul) return;
            for (int y = 0; y < height; y++)
            {
                byte* p = (byte*)dest.Address + y * dest.RowBytes;
                for (int x = 0; x < width; x++, p += 4)
                {
                    if (swap) { byte t = p[0]; p[0] = p[2]; p[2] = t; }
                    if (premul)
                    {
                        // Integer maths: a blue of 200 with alpha 128 becomes 200 * 128 / 255 =
                        // 100. The product never exceeds 65025, so it fits in an int.
                        p[0] = (byte)(p[0] * p[3] / 255);
                        p[1] = (byte)(p[1] * p[3] / 255);
                        p[2] = (byte)(p[2] * p[3] / 255);
                    }
                }
            }
        }

        public void LockBits()
        {
            // Calling LockBits twice keeps the first lock, and _scan0 stays valid until UnlockBits
            // disposes it.
            if (_isLocked) return;
            _lockedBuffer = _writeableBitmap.Lock();
            _scan0 = _lockedBuffer.Address;
            _isLocked = true;
        }

        public void UnlockBits()
        {
            if (!_isLocked) return;
            _lockedBuffer?.Dispose();
            _lockedBuffer = null;
            _scan0 = IntPtr.Zero;
            _isLocked = false;
        }

        public unsafe Color GetPixel(int x, int y)
        {
            // Without a lock there is no pointer, so opaque black is returned instead of reading
            // memory.
            if (!_isLocked) return Color.FromArgb(255, 0, 0, 0);
            // Coordinates are not checked, so callers must keep x below Width and y below Height.
            byte* pixel = (byte*)_scan0 + y * _lockedBuffer.RowBytes + x * 4;
            return Color.FromArgb(pixel[3], pixel[2], pixel[1], pixel[0]);
        }

        public unsafe void SetPixel(int x, int y, Color color)
        {
            // Writes are dropped silently when the buffer is not locked.
            if (!_isLocked) return;
            byte* pixel = (byte*)_scan0 + y * _lockedBuffer.RowBytes + x * 4;
            pixel[0] = color.B; // B
            pixel[1] = color.G; // G
            pixel[2] = color.R; // R
            pixel[3] = color.A; // A
        }

        public void Save(string filePath)
        {
            _writeableBitmap.Save(filePath);
        }

        public void Dispose()
        {
            _writeableBitmap?.Dispose();
        }
    }
}
