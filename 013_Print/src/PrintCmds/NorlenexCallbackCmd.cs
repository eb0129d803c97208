/*
 * Codes the printer sends back for state, progress, cancellation, RFID.
 */
namespace Print.PrintCmds
{
    public enum NorlenexCallbackCmd
    {
        PrinterStateChanged = 0x01,
        PrintProgressChanged = 0x02,
        TaskCanceled = 0x03,
        RFIDIdentity = 0x48
    }
}
