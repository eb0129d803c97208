/*
 * Four outcomes for handling an ESC print status: wait, send the next part, or fail with an error
 * or a cancel.
 */
namespace norlenex.Print
{
    public enum EscPrintStatusAction
    {
        Wait,
        SendNext,
        FailError,
        FailCanceled
    }
}
