/*
 * Optional printer capability that reports the ribbon color, or null when none is given.
 */
using System;

namespace Print.MutilColorPrint
{
    public interface IMutilColorPrinter
    {
        Nullable<System.Drawing.Color> GetPrinterRibbonColor();
    }
}
