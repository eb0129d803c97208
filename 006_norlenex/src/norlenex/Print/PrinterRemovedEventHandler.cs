/*
 * Callback signature for a printer being removed, passing the sender and the printer.
 */
namespace norlenex.Print
{
    public delegate void PrinterRemovedEventHandler(object sender, IPrinter printer);
}
