/*
 * RFID result codes: 0 for success, 1 to 3 for request errors, 0x11 to 0x16 for tag operation
 * failures, and 0xFF for unknown.
 */
namespace norlenex.Print.RFID
{
    public enum RFIDError
    {
        NoError = 0x00,
        InvalidParameters = 0x01,
        TimeOut = 0x02,
        NoSupport = 0x03,
        NoTag = 0x11,
        WrongPassword,
        ReadFailed,
        WriteFailed,
        LockFailed,
        KillFailed,

        UnknowError = 0xFF,
    }
}
