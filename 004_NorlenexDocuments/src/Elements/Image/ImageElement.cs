/*
 * An image element that keeps its picture inline as a Base64 string, alongside a source reference
 * and an image type. It also holds a black/white threshold that starts at 128, an invert flag and
 * an aspect-ratio lock.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Image
{
    public class ImageElement : DocumentElement
    {
        public ImageElement()
        {
            Threshold = 128;
            // Base64String starts empty rather than null, so a new element can be checked by
            // length without a null test.
            Base64String = string.Empty;
        }

        ~ImageElement()
        {
            Base64String = string.Empty;
        }

        /// <summary>
        /// 图片资源
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 图片类型
        /// </summary>
        public ImageType ImageType { get; set; }

        /// <summary>
        /// 黑白分界的阈值
        /// </summary>
        public int Threshold { get; set; }
        /// <summary>
        /// 图片源
        /// </summary>
        public string Base64String { get; set; }
        /// <summary>
        /// 是否反色
        /// </summary>
        public bool IsInverseColors { get; set; }
        /// <summary>
        /// 是否锁定长宽比
        /// </summary>
        public bool LockAspectRatio { get; set; }
    }
}
