// Stand-in for FreeImage.NET's FreeImageBitmap (FreeImage is not served). It holds only what
// 012 ImageUtil calls: load a PCX or TGA file and save it as PNG. TGA (and whatever else
// ImageSharp reads) goes through ImageSharp; PCX, which no served package reads, is decoded here
// (run-length data, 1-bit, 8-bit paletted and 24/32-bit planes).
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace FreeImageAPI
{
    public enum FREE_IMAGE_FORMAT
    {
        FIF_PNG = 13,
    }

    public class FreeImageBitmap : IDisposable
    {
        private readonly Image<Rgba32> _image;

        public FreeImageBitmap(string filename)
        {
            byte[] data = File.ReadAllBytes(filename);
            _image = data.Length > 128 && data[0] == 0x0A && data[2] == 1 ? DecodePcx(data) : Image.Load<Rgba32>(data);
        }

        public void Save(Stream stream, FREE_IMAGE_FORMAT format)
        {
            _image.SaveAsPng(stream);
        }

        public void Dispose()
        {
            _image.Dispose();
        }

        private static Image<Rgba32> DecodePcx(byte[] data)
        {
            int bitsPerPixel = data[3];
            int width = BitConverter.ToUInt16(data, 8) - BitConverter.ToUInt16(data, 4) + 1;
            int height = BitConverter.ToUInt16(data, 10) - BitConverter.ToUInt16(data, 6) + 1;
            int planes = data[65];
            int bytesPerLine = BitConverter.ToUInt16(data, 66);
            bool paletted = bitsPerPixel == 8 && planes == 1;
            if (!(bitsPerPixel == 1 && planes == 1) && !(bitsPerPixel == 8 && planes >= 1 && planes <= 4))
            {
                throw new NotSupportedException($"PCX with {bitsPerPixel} bits and {planes} planes");
            }

            var image = new Image<Rgba32>(width, height);
            byte[] line = new byte[planes * bytesPerLine];
            int pos = 128;
            for (int y = 0; y < height; y++)
            {
                // Run-length data: a byte with the two top bits set repeats the next byte.
                for (int filled = 0; filled < line.Length && pos < data.Length;)
                {
                    byte b = data[pos++];
                    int count = 1;
                    if ((b & 0xC0) == 0xC0 && pos < data.Length)
                    {
                        count = b & 0x3F;
                        b = data[pos++];
                    }
                    for (; count > 0 && filled < line.Length; count--)
                    {
                        line[filled++] = b;
                    }
                }

                for (int x = 0; x < width; x++)
                {
                    Rgba32 pixel;
                    if (bitsPerPixel == 1)
                    {
                        byte v = (line[x / 8] & (0x80 >> (x % 8))) != 0 ? (byte)255 : (byte)0;
                        pixel = new Rgba32(v, v, v);
                    }
                    else if (paletted)
                    {
                        // The 256-colour palette is the file's last 768 bytes.
                        int p = data.Length - 768 + line[x] * 3;
                        pixel = new Rgba32(data[p], data[p + 1], data[p + 2]);
                    }
                    else
                    {
                        byte r = line[x];
                        byte g = planes > 1 ? line[bytesPerLine + x] : r;
                        byte bl = planes > 2 ? line[2 * bytesPerLine + x] : r;
                        byte a = planes > 3 ? line[3 * bytesPerLine + x] : (byte)255;
                        pixel = new Rgba32(r, g, bl, a);
                    }
                    image[x, y] = pixel;
                }
            }
            return image;
        }
    }
}
