namespace Print.RFID
{
    /// <summary>
    /// Pause, RFIDWriteBufferFullyUsed and Error all leave the module paused.
    /// </summary>
    public enum RFIDState
    {
        Idle,
        Working,
        /// <summary>
        /// 由于错误的发生而暂停
        /// </summary>
        Pause,
        /// <summary>
        /// RFID写入错误的存储器已满，并且暂停。
        /// </summary>
        RFIDWriteBufferFullyUsed,
        /// <summary>
        /// RFID缓冲区已满。
        /// </summary>
        BufferFullyUsed,
        /// <summary>
        /// RFID异常错误并暂停
        /// </summary>
        Error
    }
}
