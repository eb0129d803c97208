/*
 * Finds nine-patch stretch and content insets in two ways. The first walks the chunk list of a PNG
 * stream, finds the "npTc" chunk and decodes its divs, paddings and colours into a NinePatchChunk,
 * from which one GetPadding overload takes insets. The second scans the pixels of a Bitmap outward
 * from an empty point near the middle until it reaches the non-white, non-transparent border. All
 * multi-byte values are read big-endian. The scan helpers are virtual so that subclasses can
 * change how the border is found or what counts as empty.
 */
using norlenex.Util;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Avalonia;
using Point = System.Drawing.Point;
using Color = Avalonia.Media.Color;
using Bitmap = Avalonia.Media.Imaging.Bitmap;

namespace Norlenex.Document.Views.NinePatch
{
    public class NinePatchResolver
    {
        /// <summary>
        /// Chunk type names are four ASCII characters.
        /// </summary>
        private const int TypeNameLength = 4;
        private static readonly string NinePatchType = "npTc";
        private static readonly string IENDType = "IEND";

        /// <summary>
        /// Returns the parsed chunk, or null when the signature does not match, IEND is reached, or
        /// the remaining bytes cannot hold another chunk. The stream must be seekable, since Length
        /// and Position are used.
        /// </summary>
        public NinePatchChunk? GetNinePatchChunk(Stream stream)
        {
            UInt32 magicNumber1 = ReadUInt32(stream);
            UInt32 magicNumber2 = ReadUInt32(stream);
            // Rejects any stream whose first eight bytes are not the expected signature.
            if (magicNumber1 != 0x89504E47 || magicNumber2 != 0x0D0A1A0A)
            {
                return null;
            }
            while (true)
            {
                // Stops when fewer bytes remain than a length field plus a type name.
                if (stream.Length - stream.Position < 4 + TypeNameLength)
                {
                    break;
                }
                int length = ReadInt32(stream);
                string type = ReadString(stream, TypeNameLength);
                if (type == NinePatchType)
                {
                    // The stream is now positioned at the start of the chunk's data, which is
                    // where the parser begins reading.
                    return ParseNinePathchData(stream);
                }
                else if (type == IENDType)
                {
                    break;
                }
                // A negative length, or one that runs past the end, stops the walk instead of
                // seeking outside the stream.
                if (length < 0 || length > stream.Length - stream.Position - 4)
                {
                    break;
                }
                // Skips the chunk data plus the four bytes that follow each chunk.
                stream.Position += length + 4;
            }
            return null;
        }

        /// <summary>
        /// Reads a fixed header of four counts, two skipped ints, four paddings and one more
        /// skipped int, then the x divs, y divs and colours, whose lengths are the counts read
        /// first.
        /// </summary>
        private NinePatchChunk ParseNinePathchData( Stream stream)
        {
            NinePatchChunk ninePatchChunk = new NinePatchChunk();

            ninePatchChunk.wasDeserialized = (byte)stream.ReadByte();
            ninePatchChunk.numXDivs = (byte)stream.ReadByte();
            ninePatchChunk.numYDivs = (byte)stream.ReadByte();
            ninePatchChunk.numColors = (byte)stream.ReadByte();
            // These arrays are replaced below by the ones that are read in, so they only matter if
            // reading stops early.
            ninePatchChunk.xDivs = new int[ninePatchChunk.numXDivs];
            ninePatchChunk.yDivs = new int[ninePatchChunk.numYDivs];
            ninePatchChunk.colors = new uint[ninePatchChunk.numColors];
            int padding1 = ReadInt32(stream);
            int padding2 = ReadInt32(stream);
            ninePatchChunk.paddingLeft = ReadInt32(stream);
            ninePatchChunk.paddingRight = ReadInt32(stream);
            ninePatchChunk.paddingTop = ReadInt32(stream);
            ninePatchChunk.paddingBottom = ReadInt32(stream);
            int padding3 = ReadInt32(stream);
            ninePatchChunk.xDivs = ReadIntArray(stream, ninePatchChunk.numXDivs);
            ninePatchChunk.yDivs = ReadIntArray(stream, ninePatchChunk.numYDivs);
            ninePatchChunk.colors = ReadUIntArray(stream, ninePatchChunk.numColors);
            return ninePatchChunk;
        }

        /// <summary>
        /// Big-endian: bytes 00 00 01 02 give 258.
        /// </summary>
        private UInt32 ReadUInt32(Stream stream)
        {
            int b1 = stream.ReadByte();
            int b2 = stream.ReadByte();
            int b3 = stream.ReadByte();
            int b4 = stream.ReadByte();
            return (
                (((UInt32)b1) << 24) +
                 ((UInt32)(b2 << 16)) +
                 ((UInt32)(b3 << 8)) +
                 ((UInt32)(b4 << 0))
                );
        }

        private int ReadInt32(Stream stream)
        {
            int b1 = stream.ReadByte();
            int b2 = stream.ReadByte();
            int b3 = stream.ReadByte();
            int b4 = stream.ReadByte();
            return (
                (b1 << 24) +
                 (b2 << 16) +
                 (b3 << 8) +
                 (b4 << 0)
                );
        }

        /// <summary>
        /// Decodes exactly length bytes as ASCII; bytes not read keep their zero value.
        /// </summary>
        private string ReadString(Stream stream, int length)
        {
            byte[] bytes = new byte[length];
            stream.Read(bytes, 0, length);
            return Encoding.ASCII.GetString(bytes);
        }

        private int[] ReadIntArray(Stream stream, int length)
        {
            int[] value = new int[length];
            for (int i = 0; i < length; i++)
            {
                value[i] = ReadInt32(stream);
            }
            return value;
        }

        private UInt32[] ReadUIntArray(Stream stream, int length)
        {
            UInt32[] value = new UInt32[length];
            for (int i = 0; i < length; i++)
            {
                value[i] = ReadUInt32(stream);
            }
            return value;
        }

        /// <summary>
        /// The first two x and y divs mark where the stretchable area starts and ends. Width 100
        /// with xDivs [10, 90] gives a left inset of 10 and a right inset of 100 - 90 = 10. Missing
        /// divs fall back to zero insets.
        /// </summary>
        public Thickness GetPadding(double imageWidth, double imageHeight, NinePatchChunk ninePatchChunk)
        {
            int far_left = 0, far_top = 0;
            double far_right = imageWidth;
            double far_bottom = imageHeight;

            if (ninePatchChunk.xDivs.Length >= 1)
                far_left = ninePatchChunk.xDivs[0];
            if (ninePatchChunk.yDivs.Length >= 1)
                far_top = ninePatchChunk.yDivs[0];
            if (ninePatchChunk.xDivs.Length >= 2)
                far_right = ninePatchChunk.xDivs[1];
            if (ninePatchChunk.yDivs.Length >= 2)
                far_bottom = ninePatchChunk.yDivs[1];

            return new Thickness(far_left, far_top, imageWidth - far_right, imageHeight - far_bottom);
        }

        /// <summary>
        /// Finds the empty centre, then the top and bottom bounds along its column, then the left
        /// and right bounds across each row between them. The pixels are locked only while the scan
        /// runs.
        /// </summary>
        public Thickness GetPadding(Bitmap bitmap)
        {
            FastBitmapIO fastBitmapIO = new FastBitmapIO(bitmap);
            fastBitmapIO.LockBits();
            Point emptyCenter = GetEmptyCenter(fastBitmapIO);
            int top = GetTop(fastBitmapIO, emptyCenter);
            int bottom = GetBottom(fastBitmapIO, emptyCenter);
            int left = GetLeft(fastBitmapIO, emptyCenter, top, bottom);
            int right = GetRight(fastBitmapIO, emptyCenter, top, bottom);
            fastBitmapIO.UnlockBits();
            return new Thickness(left, top, bitmap.Size.Width - right, bitmap.Size.Height - bottom);
        }

        /// <summary>
        /// Walks up the centre column; a border pixel at y 5 with the centre at y 50 returns 6, the
        /// first empty row. Row 0 is never checked, so with no border the result is 0.
        /// </summary>
        protected virtual int GetTop(FastBitmapIO fastBitmapIO, Point center)
        {
            for (int y_top = center.Y; y_top > 0; y_top--)
            {
                Color color = fastBitmapIO.GetPixel(center.X, y_top);
                if (!IsWhiteOrTransparent(color))
                {
                    return (y_top + 1);
                }
            }
            return 0;
        }

        /// <summary>
        /// For each row from top to bottom, walks left from the centre to the first border pixel
        /// and keeps the largest such x, so the result is the tightest bound over all rows. Border
        /// pixels at x 3 in one row and x 7 in another give 8.
        /// </summary>
        protected virtual int GetLeft(FastBitmapIO fastBitmapIO, Point center, int top, int bottom)
        {
            int left = 0;
            for (int y = top; y <= bottom; y++)
            {
                for (int x_left = center.X; x_left > left; x_left--)
                {
                    Color color = fastBitmapIO.GetPixel(x_left, y);
                    if (!IsWhiteOrTransparent(color))
                    {
                        if (x_left <= left)
                        {
                            break;
                        }
                        left = x_left;
                        break;
                    }
                }
            }
            return (left + 1);
        }

        /// <summary>
        /// Mirrors GetLeft and keeps the smallest border x to the right of centre. Border pixels at
        /// x 92 and x 95 give 91, and with no border it gives Width - 1.
        /// </summary>
        protected virtual int GetRight(FastBitmapIO fastBitmapIO, Point center, int top, int bottom)
        {
            int right = fastBitmapIO.Width;
            for (int y = top; y <= bottom; y++)
            {
                for (int x_right = center.X; x_right < right; x_right++)
                {
                    Color color = fastBitmapIO.GetPixel(x_right, y);
                    if (!IsWhiteOrTransparent(color))
                    {
                        if (x_right >= right)
                        {
                            break;
                        }
                        right = x_right;
                        break;
                    }
                }
            }
            return (right - 1);
        }

        /// <summary>
        /// Returns the row just above the first border pixel below the centre, or the last row when
        /// none is found.
        /// </summary>
        protected virtual int GetBottom(FastBitmapIO fastBitmapIO, Point center)
        {
            for (int y_bottom = center.Y; y_bottom < fastBitmapIO.Height; y_bottom++)
            {
                Color color = fastBitmapIO.GetPixel(center.X, y_bottom);
                if (!IsWhiteOrTransparent(color))
                {
                    return (y_bottom - 1);
                }
            }
            // With no border below, a height of 100 gives 99, so the bottom inset becomes 100 - 99
            // = 1.
            return fastBitmapIO.Height - 1;
        }

        /// <summary>
        /// If the middle pixel is not empty, searches rows upward from the middle and then
        /// downward. In each row it scans leftward from the centre column and then rightward, and
        /// returns the first empty pixel it finds. Row 0 and column 0 are never visited.
        /// </summary>
        protected virtual Point GetEmptyCenter(FastBitmapIO fastBitmapIO)
        {
            int center_x = fastBitmapIO.Width / 2;
            int center_y = fastBitmapIO.Height / 2;
            Color color = fastBitmapIO.GetPixel(center_x, center_y);
            if (IsWhiteOrTransparent(color))
            {
                return new Point(center_x, center_y);
            }
            for (int offsetY = center_y; offsetY > 0; offsetY--)
            {
                for (int offsetX = center_x; offsetX > 0; offsetX--)
                {
                    color = fastBitmapIO.GetPixel(offsetX, offsetY);
                    if (IsWhiteOrTransparent(color))
                    {
                        return new Point(offsetX, offsetY);
                    }
                }
                for (int offsetX = center_x + 1; offsetX < fastBitmapIO.Width; offsetX++)
                {
                    color = fastBitmapIO.GetPixel(offsetX, offsetY);
                    if (IsWhiteOrTransparent(color))
                    {
                        return new Point(offsetX, offsetY);
                    }
                }
            }
            for (int offsetY = center_y + 1; offsetY < fastBitmapIO.Height; offsetY++)
            {
                for (int offsetX = center_x; offsetX > 0; offsetX--)
                {
                    color = fastBitmapIO.GetPixel(offsetX, offsetY);
                    if (IsWhiteOrTransparent(color))
                    {
                        return new Point(offsetX, offsetY);
                    }
                }
                for (int offsetX = center_x + 1; offsetX < fastBitmapIO.Width; offsetX++)
                {
                    color = fastBitmapIO.GetPixel(offsetX, offsetY);
                    if (IsWhiteOrTransparent(color))
                    {
                        return new Point(offsetX, offsetY);
                    }
                }
            }
            // With no empty pixel found, the middle is returned anyway, so the later scans start
            // from a border pixel.
            return new Point(center_x, center_y);
        }

        /// <summary>
        /// 透明或白色(255,255,255)
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        protected virtual bool IsWhiteOrTransparent(Color color)
        {
            // Any fully transparent pixel counts as empty whatever its RGB. A pixel that is only
            // partly transparent and not pure white counts as border.
            Color c1 = color;
            return c1.A == 0 || (c1.R == 255 && c1.G == 255 && c1.B == 255);
        }

    }
}
