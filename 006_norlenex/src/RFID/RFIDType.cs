namespace RFID
{
    /// <summary>
    /// Kind of RFID tag a label writes: Normal and Test are the choices the editor offers (010),
    /// Item is a new RFID element's (021), ISO18K6C the tag kind RFIDPrinter writes, MifareNormal
    /// and AnticollisionRFID the kinds PT60DC and PT68DC read.
    /// </summary>
    public enum RFIDType
    {
        Normal,
        Test,
        Item,
        ISO18K6C,
        MifareNormal,
        AnticollisionRFID
    }
}
