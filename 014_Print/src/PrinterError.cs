/*
 * Combines printer and RFID errors in one numbering: general print errors use -1 to 13, RFID
 * errors use the 1000 range, PrintCanceled is 10000 and PrintHeaderError is 20000. Keeping the
 * ranges apart lets one value say which kind of error occurred.
 */
namespace Print
{
    /// <summary>
    /// 整合了RFID和打印的错误，由于其中用到打印错误的都用转为使用此类，打印正常和RFID部分的正常相同，都为0，打印错误与RFID部分的打印错误故意错开，为降低维护成本应无影响。
    /// </summary>
    public enum PrinterError
    {
        #region 打印共用枚举

        UnknowError = -1,
        NoError = 0,
        Offlined = 1,
        OutOfPaper = 2,
        LidOpened = 3,
        /// <summary>
        /// 碳带安装不到位，PT100S打印中检测到碳带尽头时上报，RFID写入时碳带安装不到位上报。
        /// </summary>
        PrinterEngineError = 4,
        Overheated = 5,
        UnidentifiedCarbonRibbon = 6,
        OutOfCarbonRibbon = 7,
        WriteRFIDFailed = 8,

        CutFailed = 9,
        LockedRotor = 10,

        PowerIsTooLow = 11,

        UnidentifiedLabel = 12,

        BatteryOverTemp = 13,
        #endregion
        #region RFID部分枚举
        PrinterHeaderUnLocked = 1000,
        /// <summary>
        /// These values are 1000 plus the matching RFIDError code; for example, NoTag 0x11 = 17
        /// becomes 1017 and KillFailed 0x16 = 22 becomes 1022.
        /// </summary>
        RFIDInvalidParameters = 1001,
		RFIDTimeOut = 1002,
		RFIDNoSupport = 1003,
		RFIDNoTag = 1017,
		RFIDWrongPassword = 1018,
		RFIDReadFailed = 1019,
		RFIDWriteFailed = 1020,
		RFIDLockFailed = 1021,
		RFIDKillFailed = 1022,

        #endregion
        /// <summary>
        /// 打印工作已取消
        /// </summary>
        PrintCanceled = 10000,

        /// <summary>
        /// 打印错误（加上头状态错误，用于打印机头状态错误的时候）
        /// </summary>
        PrintHeaderError = 20000,

    }

}
