/*
 * Callback signature passing a printer and its new PrinterState.
 */
namespace norlenex.Print
{
    public delegate void PrinterStateChangedEventHandler(IPrinter sender, PrinterState newState);
}
