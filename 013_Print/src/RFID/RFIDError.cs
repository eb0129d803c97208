namespace Print.RFID
{
    /// <summary>
    ///     错误码
    /// </summary>
    public enum RFIDError
    {
        /// <summary>
        ///     无错误
        /// </summary>
        NoError = 0x00,
        /// <summary>
        ///     无效参数
        /// </summary>
        InvalidParameters = 0x01,
        /// <summary>
        ///     设备超时
        /// </summary>
        TimeOut = 0x02,
        /// <summary>
        ///     不支持
        /// </summary>
        NoSupport = 0x03,
        /// <summary>
        ///     没有标签
        /// </summary>
        NoTag = 0x11,
        /// <summary>
        ///     密码错误
        /// </summary>
        WrongPassword = 0x12,
        /// <summary>
        ///     标签读取错误
        /// </summary>
        ReadFailed = 0x13,
        /// <summary>
        ///     标签写入错误
        /// </summary>
        WriteFailed = 0x14,
        /// <summary>
        ///     锁定错误
        /// </summary>
        LockFailed = 0x15,
        /// <summary>
        ///     注销操作错误
        /// </summary>
        KillFailed = 0x16,
        /// <summary>
        ///     其他错误
        /// </summary>
        UnknowError = 0xFF,
    }
}
