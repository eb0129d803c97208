/*
 * Contract for listing connected printers, raising events when one is plugged in or removed, and
 * resolving a series object.
 */
using System.Collections.Generic;
using Print.Series;

namespace Print
{
    public interface IPrinterManager
    {
        List<IPrinter> GetPrinters();

        event PrinterInsertedEventHandler PrinterInserted;
        event PrinterRemovedEventHandler PrinterRemoved;

        PrinterSeries GetPrinterSeries(PrinterSeriesType printerSeriesType, string printerName);
    }
}
