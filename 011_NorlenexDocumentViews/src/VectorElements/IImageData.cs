using Avalonia;
using Avalonia.Media;

namespace Norlenex.Document.Views.VectorElements
{
    /// <summary>
    /// Read access to a bitmap's pixels, by point or by column and row.
    /// </summary>
    public interface IImageData
    {
        Color this[Point point] { get; }

        Color this[int x, int y] { get; }

        int Width { get; }

        int Height { get; }
    }

    /// <summary>
    /// A black-and-white mask the outline tracer marks and clears.
    /// </summary>
    internal interface IBinaryImage
    {
        bool this[Point pt] { get; set; }

        bool this[int x, int y] { get; set; }

        int Width { get; }

        int Height { get; }

        bool IsEmpty { get; }

        void Clear(bool newValue);

        void Invert(ScanLine scan);
    }
}
