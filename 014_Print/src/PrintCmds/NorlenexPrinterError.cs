/*
 * Printer error codes grouped by their high hex digit: 0x0_ print head, 0x1_ paper and marks, 0x2_
 * carbon ribbon, then rotor, lid, cutter, battery, RFID and task abort. 0xFF is Unknown.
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
        PaperUnDetected = 0x011,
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

        RFIDWriteFailed=0x70,
        RFIDReadFailed=0x71,

        PrintTaskAborted = 0x80,


        Unknown = 0xFF
    }
}
