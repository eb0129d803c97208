using norlenex.Util;
using System.Drawing;

namespace norlenex.Print.MutilColorPrint
{
    public interface IMutilColorPrinter
    {
        /// <summary>
        /// Returns System.Drawing.Color, unlike the Avalonia Color in ColorInfo; convert before
        /// comparing.
        /// </summary>
        Color? GetPrinterRibbonColor();
    }
}
