/*
 * Callback signature for print progress, passing the task and its printed page count.
 */
namespace norlenex.Print
{
    public delegate void PrintProgressChangedEventHandler(PrintTask sender, int printedPageCount);
}
