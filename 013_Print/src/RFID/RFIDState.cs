namespace Print.RFID
{
    /// <summary>
    ///     RFID状态
    /// </summary>
    public enum RFIDState
    {
        /// <summary>
        ///     空闲
        /// </summary>
        Idle = 0x00,
        /// <summary>
        ///     工作中
        /// </summary>
        Working = 0x01,
        /// <summary>
        ///     暂停
        /// </summary>
        Pause = 0x02,
        /// <summary>
        ///     RFID写缓冲区取尽
        /// </summary>
        RFIDWriteBufferFullyUsed = 0x03,//指令执行过程中命令缓冲区取尽，写入失败
        /// <summary>
        ///     缓冲区耗尽
        /// </summary>
        BufferFullyUsed = 0x04,//指令执行过程中命令缓冲区取尽，写入失败
        /// <summary>
        ///     错误
        /// </summary>
        Error = 0x05
    }
}
