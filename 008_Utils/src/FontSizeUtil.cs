using System.Windows;


namespace Utils
{
    /// <summary>
    /// 字体大小度量单位转换
    /// </summary>
    public class FontSizeUtil
    {
        /// <summary>
        /// 获取字体大小换算比例(像素转化为csh尺寸)
        /// </summary>
        /// <returns></returns>
        public static double GetDisplayFontSizeScale_PixelToMM()
        {
            //2023-08-31 非WPF下渲染1pt=0.352775mm，此值固定不变，但是WPF下计算结果不一致
            return 0.35277777777777775;
        }
    }
}
