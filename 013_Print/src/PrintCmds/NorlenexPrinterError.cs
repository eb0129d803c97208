/*
 * Error codes the printer reports, grouped by high hex digit: print head 0x0_, paper and marks
 * 0x1_, ribbon 0x2_, then motor, lid, cutter, battery, RFID and abort.
 */
namespace Print.PrintCmds
{
    public enum NorlenexPrinterError
    {
        None = 0x00,
        PrintHeadOverHeat = 0x01,
        PrintHeadUnlocked = 0x02,
        PrintHeadMismatch = 0x03,

        PaperRunOut = 0x10,
        PaperUnDetected = 0x11,
        PaperUnidentified = 0x12,

        GapUnDetected = 0x13,
        HoleUnDetected = 0x14,
        BlackMarkUnDetected = 0x15,

        CarbonRibbonRunOut = 0x20,
        CarbonRibbonUnidentified = 0x21,

        RotorLocked = 0x30,
        LidOpened = 0x40,
        CutFailed = 0x50,
        BatteryLowLevel = 0x60,
        BatteryOverHeat = 0x61,

        RFIDWriteFailed = 0x70,
        RFIDReadFailed = 0x71,

        PrintTaskAborted = 0x80,
        /// <summary>
        /// 0xFF is the largest byte value and sits outside every group.
        /// </summary>
        Unknown = 0xFF
    }
}
