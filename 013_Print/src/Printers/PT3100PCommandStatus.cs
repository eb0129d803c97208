namespace Print.Printers
{
    /// <summary>
    ///     命令包状态枚举
    /// </summary>
    public enum PT3100PCommandStatus
    {
        /// <summary>
        ///     正常
        /// </summary>
        Normal = 0x00,
        /// <summary>
        ///     参数错误
        /// </summary>
        InvalidParameters = 0x01,
        /// <summary>
        ///     通信超时
        /// </summary>
        TimeOut = 0x02,
    }
}
