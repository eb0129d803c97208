using norlenex.Util;
using Avalonia.Media;

namespace norlenex.Print.MutilColorPrint
{
    public interface IMutilColorPrinter
    {
        /// <summary>
        /// The loaded ribbon's colour, an Avalonia Color as ColorInfo's and the print task's
        /// colours (GarviMexCarvingPrinter compares them); null when the printer does not say.
        /// </summary>
        Color? GetPrinterRibbonColor();
    }
}
