/*
 * Lets a multicolour printer report its loaded ribbon colour, or null when unknown.
 */
using System.Drawing;

namespace Print.MutilColorPrint
{
    public interface IMutilColorPrinter
    {
        /// <summary>
        /// 获取多色打印机碳带颜色
        /// </summary>
        /// <returns>颜色，返回null表示未知碳带</returns>
        Color? GetPrinterRibbonColor();
    }
}
