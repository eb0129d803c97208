/*
 * Callback signature that returns the RFID data bytes for a given page number.
 */
namespace norlenex.Print
{
    public delegate byte[] GetRFIDDataHandler(int pageNumber);
}
