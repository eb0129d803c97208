/*
 * RFID module work states, numbered 0 for Idle through 5 for Error.
 */
namespace norlenex.Print.RFID
{
    /// <summary>
    /// 只读变量SYS_WORK_STATE。
    /// </summary>
    public enum RFIDState
    {
        Idle = 0x00,
        Working,
        Pause,
        RFIDWriteBufferFullyUsed,
        BufferFullyUsed,
        Error,
    }
}
