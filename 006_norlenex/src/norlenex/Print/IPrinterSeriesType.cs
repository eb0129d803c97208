/*
 * Lets an object report which PrinterSeriesType it belongs to.
 */
using Avalonia.Media.Imaging;
using norlenex.Print.Series;

namespace norlenex.Print
{
    public interface IPrinterSeriesType
    {
        PrinterSeriesType GetPrinterSeriesType();
    }
}
