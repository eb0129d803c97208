/*
 * PT3100P command codes: clearing and writing the buffer, starting a print, querying paper size,
 * state, model and version, and updating settings.
 */
namespace norlenex.Print.Printers
{
    public enum PT3100PCommandType
    {
        ClearBuffer = 0x21,
        WriteBuffer = 0x22,
        StartPrint = 0x2F,
        GetPaperSize = 0x51,
        GetPrinterState = 0x52,
        UpdateSetting = 0x61,
        GetPrinterModel = 0x80,
        GetPrinterVersion = 0x81
    }
}
