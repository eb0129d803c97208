namespace norlenex.Util;

public static class PixelUtil
{
    /// <summary>
    /// 转换 像素值为 mm
    /// </summary>
    /// <param name="pixelValue"></param>
    /// <returns></returns>
    public static double ConvertToMM(double pixelValue)
    {
        // At 96 DPI one inch is 96 pixels, so 96 px gives 25.4 mm and 10 mm gives about 37.8 px.
        const double dpi = 96; // 假设屏幕分辨率为96 DPI.
        const double mmPerInch = 25.4; // 1英寸 = 25.4mm

        // 首先将像素转换为英寸，然后再转换为毫米
        return mmPerInch * pixelValue / dpi;

    }

    public static double ConvertToPixel(double mmValue)
    {
        const double dpi = 96; // 假设屏幕分辨率为96 DPI.
        const double mmPerInch = 25.4; // 1英寸 = 25.4mm

        // 首先将毫米转换为英寸，然后再转换为像素
        return dpi * mmValue / mmPerInch;
    }
}
