/*
 * Callback signature for a printer status change, passing an error that may be null.
 */
namespace norlenex.Print
{
    public delegate void OnPrinterStatusChangedEventHandler(PrinterError? printerError);
}
