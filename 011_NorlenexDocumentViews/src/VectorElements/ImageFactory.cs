/*
 * Builds the image helpers used by the outline code: a binary mask of a given size and a
 * pixel-access wrapper around a bitmap.
 */
using Avalonia.Media.Imaging;

namespace Norlenex.Document.Views.VectorElements
{
    internal class ImageFactory
    {
        public static IBinaryImage GetBinaryImage(int width, int height)
        {
            return new SimpleBinaryImage(width, height);
        }

        public static IImageData GetImageData(Bitmap bitmap)
        {
            return new SimpleImageData(bitmap);
        }
    }
}
