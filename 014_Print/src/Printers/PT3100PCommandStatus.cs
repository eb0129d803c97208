/*
 * Result codes for a PT3100P command: normal, invalid parameters or timeout.
 */
namespace norlenex.Print.Printers
{
    public enum PT3100PCommandStatus
    {
        Normal = 0,
        InvalidParameters = 1,
        TimeOut = 2
    }
}
