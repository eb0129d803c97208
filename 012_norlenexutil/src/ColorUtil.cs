/*
 * Converts an Avalonia color to an ImageSharp color by copying its red, green, blue and alpha
 * bytes unchanged.
 */
using SkiaSharp;

namespace norlenex.util;

public static class ColorUtil
{
    public static SixLabors.ImageSharp.Color ToImageSharpColor(this Avalonia.Media.Color color)
    {
        return SixLabors.ImageSharp.Color.FromPixel(new SixLabors.ImageSharp.PixelFormats.Rgba32(color.R, color.G, color.B, color.A));
    }
}
