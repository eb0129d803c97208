/*
 * Error codes in one integer space, grouped by range: -1 for unknown, 0 for no error, 1 to 14 for
 * device faults, 1000 to 1022 for head lock and RFID, 2001 to 2064 for material, sticker, ribbon
 * and battery, and 10000 and above for cancel, print head, hole, line and paper conditions.
 */
using norlenex.Print.Series;

namespace norlenex.Print
{
    public enum PrinterError
    {
        UnknowError = -1,
        NoError = 0x00000000,
        /// <summary>
        /// The editor's (010) name for NoError.
        /// </summary>
        None = NoError,
        /// <summary>
        /// CancelError (1) and PrintCanceled (10000) are separate codes, so checks for cancellation
        /// need to test both.
        /// </summary>
        CancelError = 0x00000001,
        OutOfPaper = 0x00000002,
        LidOpened = 0x00000003,
        PrinterEngineError = 0x00000004,
        Overheated = 0x00000005,
        UnidentifiedCarbonRibbon = 0x00000006,
        OutOfCarbonRibbon = 0x00000007,
        CutFailed = 0x00000008,
        LockedRotor = 0x00000009,
        PowerIsTooLow = 0x0000000A,
        UnidentifiedLabel = 0x0000000B,
        BatteryOverTemp = 0x0000000C,
        UnidentifiedRibbon = 0x0000000D,
        BatteryTempError = 0x0000000E,

        /// <summary>
        /// 打印机头锁已经解

        /// </summary>
        PrinterHeaderUnLocked = 1000,
        /// <summary>
        /// 0x3E9 is 1001; PrinterHeaderUnLocked and the RFID codes equal 1000 plus the RFIDError
        /// values, e.g. NoTag 0x11 gives 1017 and KillFailed 0x16 gives 1022.
        /// </summary>
        RFIDInvalidParameters = 0x3E9,
        RFIDTimeOut = 1002,
        RFIDNoSupport = 1003,
        RFIDNoTag = 1017,
        RFIDWrongPassword = 1018,
        RFIDReadFailed = 1019,
        RFIDWriteFailed = 1020,
        RFIDLockFailed = 1021,
        RFIDKillFailed = 1022,
        MaterialError = 2001,
        StickerNotFound = 2002,
        MaterialNotFound = 2003,
        PaperUnidentified = 2004,
        OutOfMaterial = 2005,
        OutOfSticker = 2006,
        StickerError = 2007,
        RibbonError = 2008,
        RibbonNotFound = 2009,
        /// <summary>
        /// The values in this band are not in declaration order: OutOfTubeChipset (2064) comes
        /// before RibbonException (2032), so match on value, not position.
        /// </summary>
        RibbonUnidentified = 2016,
        OutOfRibbonOrMaterialError = 2024,
        OutOfTubeChipset = 2064,
        RibbonException = 2032,
        BatteryTemperatureException = 2033,
        OutOfBatteryLevel = 2034,
        VoltageException = 2035,
        CuttingKnifeException = 2036,
        /// <summary>
        /// 0x2710 is 10000 and 0x4E20 is 20000; the four codes after PrintHeaderError run 20001 to
        /// 20004.
        /// </summary>
        PrintCanceled = 0x00002710,
        PrintHeaderError = 0x00004E20,

        /// <summary>
        /// 空洞未找到
        /// </summary>
        HoleUnDetected = 0x00004E21,  

        /// <summary>
        /// 上线
        /// </summary>
        OnLined = 0x00004E22,
        
        /// <summary>
        /// 缺纸
        /// </summary>
        OutOfPaperPT20Series = 0x00004E23,

        /// <summary>
        /// 写RFID标签失败
        /// </summary>
        WriteRFIDFailed = 0x00004E24,
        /// <summary>
        /// 0x1869F is 99999, the largest code in this enum.
        /// </summary>
        Offlined = 0x0001869F ,

    }
}
