/*
 * Callback signature for a printer appearing, passing the sender and the printer.
 */
namespace norlenex.Print
{
    public delegate void PrinterInsertedEventHandler(object sender, IPrinter printer);
}
