/*
 * Supplies a fixed pixel-to-millimetre scale for font sizes; the value never depends on the
 * current display.
 */
using Avalonia.Media;
using Avalonia;
using Avalonia.Metadata;

namespace norlenex.Util
{
    public class FontSizeUtil
    {
        /// <summary>
        /// 获取当前通用字体大小缩放比（像素→mm）
        /// </summary>
        public static double GetDisplayFontSizeScale_PixelToMM()
        {
            return 0.35277777777777775;
        }
    }
}
