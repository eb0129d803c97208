namespace RFID
{
    /// <summary>
    /// Where a label's tag data goes. RFIDPrinter sends the value as the tag's memory bank
    /// (ISO 18000-6C: 1 EPC, 2 TID, 3 USER); Begin/Start and End are the editor's choices (010,
    /// 021).
    /// </summary>
    public enum RFIDPosition
    {
        Begin = 1,
        Start = Begin,
        End = 2,
        USER = 3
    }
}
