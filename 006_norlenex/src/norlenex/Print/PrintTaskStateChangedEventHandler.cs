/*
 * Callback signature for a print task state change, passing the task and its new state.
 */
namespace norlenex.Print
{
    public delegate void PrintTaskStateChangedEventHandler(PrintTask sender, PrintTaskState newState);
}
