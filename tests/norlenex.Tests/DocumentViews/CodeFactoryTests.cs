/*
 * Checks both outputs of TwoDimensionalCodeFactory for QR, Data Matrix and PDF417: a bitmap with
 * one pixel per module, and a PathGeometry of rectangles. Pixels reads the bitmap into a grid, and
 * Rasterize turns the geometry's figures back into a module grid while counting modules covered
 * twice. Decode pads either grid with a white quiet zone and runs ZXing on it. Each code must
 * decode to its own text, and the outline must cover no module twice.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Codes.TwoDimensionalCodes;
using Xunit;
using ZXing;
using ZXing.Common;

namespace norlenex.Tests.DocumentViews
{
    public class CodeFactoryTests
    {
        /// <summary>
        /// The blue byte of each pixel (the bitmaps are black and white), row by row.
        /// </summary>
        private static byte[,] Pixels(WriteableBitmap bitmap)
        {
            using var locked = bitmap.Lock();
            // Each pixel is one 4-byte int, so a row holds RowBytes / 4 ints. That stride can be
            // wider than the image width, so the copy takes whole rows.
            var raw = new int[locked.RowBytes / 4 * bitmap.PixelSize.Height];
            System.Runtime.InteropServices.Marshal.Copy(locked.Address, raw, 0, raw.Length);
            var pixels = new byte[bitmap.PixelSize.Width, bitmap.PixelSize.Height];
            for (int y = 0; y < bitmap.PixelSize.Height; y++)
                for (int x = 0; x < bitmap.PixelSize.Width; x++)
                    pixels[x, y] = (byte)(raw[y * locked.RowBytes / 4 + x] & 0xFF);
            return pixels;
        }

        /// <summary>
        /// Reads a one-pixel-per-module bitmap with ZXing, after adding the quiet zone the
        /// factory leaves out.
        /// </summary>
        private static string Decode(byte[,] pixels, BarcodeFormat format)
        {
            const int quiet = 4;
            int width = pixels.GetLength(0), height = pixels.GetLength(1);
            // The padded buffer starts all white, so the border stays light. A 21 × 21 grid
            // becomes 29 × 29 with the code at offset 4, 4.
            var luminance = Enumerable.Repeat((byte)255, (width + 2 * quiet) * (height + 2 * quiet)).ToArray();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    luminance[(y + quiet) * (width + 2 * quiet) + x + quiet] = pixels[x, y];
            // Gray8 reads the buffer as one luminance byte per pixel.
            var source = new RGBLuminanceSource(luminance, width + 2 * quiet, height + 2 * quiet, RGBLuminanceSource.BitmapFormat.Gray8);
            var reader = new MultiFormatReader();
            var hints = new System.Collections.Generic.Dictionary<DecodeHintType, object>
            {
                [DecodeHintType.POSSIBLE_FORMATS] = new[] { format },
                [DecodeHintType.PURE_BARCODE] = format != BarcodeFormat.PDF_417,
                [DecodeHintType.TRY_HARDER] = true,
            };
            // A failed read gives null here, so the test then fails on the comparison with the
            // text.
            return reader.decode(new BinaryBitmap(new HybridBinarizer(source)), hints)?.Text;
        }

        /// <summary>
        /// The figures' rectangles on a grid of the converter's module size (ten units), as
        /// pixels, with the count of modules drawn more than once.
        /// </summary>
        private static (byte[,] Pixels, int Overlaps) Rasterize(PathGeometry geometry)
        {
            var rects = geometry.Figures.Select(f =>
            {
                var points = new[] { f.StartPoint }.Concat(f.Segments.SelectMany(s => s switch
                {
                    LineSegment line => new[] { line.Point },
                    PolyLineSegment poly => poly.Points.ToArray(),
                    _ => Array.Empty<Point>(),
                })).ToList();
                // Point coordinates are divided by the module size and rounded to module edges. A
                // figure spanning 30 to 50 across and 0 to 10 down becomes columns 3 to 5 and row
                // 0 to 1, with the ends exclusive.
                return (X0: (int)Math.Round(points.Min(p => p.X) / 10), Y0: (int)Math.Round(points.Min(p => p.Y) / 10),
                        X1: (int)Math.Round(points.Max(p => p.X) / 10), Y1: (int)Math.Round(points.Max(p => p.Y) / 10));
            }).ToList();
            // The grid starts at module 0, 0 and reaches the furthest right and bottom edges.
            // Modules no rectangle covers stay white.
            var pixels = new byte[rects.Max(r => r.X1), rects.Max(r => r.Y1)];
            for (int x = 0; x < pixels.GetLength(0); x++)
                for (int y = 0; y < pixels.GetLength(1); y++)
                    pixels[x, y] = 255;
            int overlaps = 0;
            foreach (var r in rects)
                for (int x = r.X0; x < r.X1; x++)
                    for (int y = r.Y0; y < r.Y1; y++)
                    {
                        // A module already black was covered by an earlier rectangle, so it counts
                        // as an overlap.
                        if (pixels[x, y] == 0) overlaps++;
                        pixels[x, y] = 0;
                    }
            return (pixels, overlaps);
        }

        [AvaloniaFact]
        public void TwoDimensionalCodes_EncodeTheirTextAndDrawEveryDarkModuleOnce()
        {
            foreach (var (system, format) in new[]
            {
                (TwoDimensionalCodeSystem.QR_CODE, BarcodeFormat.QR_CODE),
                (TwoDimensionalCodeSystem.DATA_MATRIX, BarcodeFormat.DATA_MATRIX),
                (TwoDimensionalCodeSystem.PDF_417, BarcodeFormat.PDF_417),
            })
            {
                // The same text is used for all three systems, so each decode is compared against
                // it.
                var code = new TwoDimensionalCode { Text = "Norlenex 2024-0815 label", System = system, Level = 2 };

                // The bitmap the print path takes, one pixel per module.
                Assert.Equal(code.Text, Decode(Pixels(TwoDimensionalCodeFactory.GetImageBitmap(code, 40)), format));

                // The outline the views draw: rectangles over the dark modules, none twice.
                var (outline, overlaps) = Rasterize(TwoDimensionalCodeFactory.GetImage(code, 40));
                // Zero means no two rectangles share a module.
                Assert.Equal(0, overlaps);
                Assert.Equal(code.Text, Decode(outline, format));
            }
        }
    }
}
