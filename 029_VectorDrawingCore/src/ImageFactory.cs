/*
 * Hands out the concrete types behind IBinaryImage and IImageData, so callers such as the outline
 * builder use only the interfaces.
 */
using System.Drawing;

namespace VectorDrawing.Core
{
    class ImageFactory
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
