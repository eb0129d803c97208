namespace RFID
{
    /// <summary>
    /// Kind of RFID tag a label writes: Normal and Test are the choices the editor offers (010),
    /// Item is a new RFID element's (021), ISO18K6C the tag kind RFIDPrinter writes.
    /// </summary>
    public enum RFIDType
    {
        Normal,
        Test,
        Item,
        ISO18K6C
    }
}
