using System;
using Avalonia.Media;

namespace norlenex.Util
{
    /// <summary>
    /// An image the print path reads pixel by pixel, turned by Direction and shifted by the
    /// offsets (the current copy of 008's Utils.IImage, with Avalonia colours).
    /// </summary>
    public interface IImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        int OffsetX { get; set; }
        int OffsetY { get; set; }
        ImageDirection Direction { get; set; }
        Color GetColor(int x, int y);
    }
}
