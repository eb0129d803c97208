/*
 * Lists the known printers, raises events when one is inserted or removed, and resolves a
 * PrinterSeries from a series type and printer name.
 */
using System.Collections.Generic;

namespace Print
{
    public interface IPrinterManager
    {
        List<IPrinter> GetPrinters();
        event PrinterInsertedEventHandler PrinterInserted;
        event PrinterRemovedEventHandler PrinterRemoved;
        Series.PrinterSeries GetPrinterSeries(Series.PrinterSeriesType printerSeriesType, string printerName);
    }
}
