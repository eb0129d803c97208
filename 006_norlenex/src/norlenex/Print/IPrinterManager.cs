/*
 * Printer discovery: GetPrinters lists printers, PrinterInserted and PrinterRemoved report
 * arrivals and removals, and GetPrinterSeries resolves a series from a type and printer name.
 */
using norlenex.Print.Series;
using System.Collections.Generic;

namespace norlenex.Print
{
    public interface IPrinterManager
    {
        List<IPrinter> GetPrinters();
        event PrinterInsertedEventHandler PrinterInserted;
        event PrinterRemovedEventHandler PrinterRemoved;
        PrinterSeries GetPrinterSeries(PrinterSeriesType printerSeriesType, string printerName);
    }
}
