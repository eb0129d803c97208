/*
 * Event signatures for print progress, task state, printer insertion and removal, and printer
 * state. Each passes the sender and the new value.
 */
namespace Print
{
    public delegate void PrintProgressChangedEventHandler(PrintTask sender, int printedPageCount);
    public delegate void PrintTaskStateChangedEventHandler(PrintTask sender, PrintTaskState newState);
    public delegate void PrinterInsertedEventHandler(object sender, IPrinter printer);
    public delegate void PrinterRemovedEventHandler(object sender, IPrinter printer);
    public delegate void PrinterStateChangedEventHandler(IPrinter sender, PrinterState newState);
}
