/*
 * RFID command codes: 0x00 to 0x04 for positioning, printing and failed-write records, 0x38 to
 * 0x3B for card and block access, and 0x60 upward for tag inventory, access, power and filter
 * commands.
 */
namespace norlenex.Print.RFID
{
    public enum RFIDCommands
    {
        GetState = 0x00,
        GotoRFIDArea = 0x01,
        BackToPrintStartPosition = 0x02,
        Print = 0x03,
        ReadRFIDWriteFailedRecords = 0x04,

        ReadCardInfo = 0x38,
        ReadBlockInfo = 0x39,
        WriteBlockInfo = 0x3A,
        WriteBlockInfoOnPrinting = 0x3B,

        InventoryOnce = 0x60,
        /// <summary>
        /// Members from here count up from 0x60 with no gaps, so TagContinuousInventory is 0x6C;
        /// inserting a member would shift every later code.
        /// </summary>
        ReadTagInfo,
        WriteTagInfo,
        TagLock,
        TagKill,

        TxPowerSet,
        FilterSet,
        FilterTagRead,
        FilterTagWrite,
        FilterTagLock,
        FilterTagKill,
        WriteOnPrintingTag,
        TagContinuousInventory,
    }
}
