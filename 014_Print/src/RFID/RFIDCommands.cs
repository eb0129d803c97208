using System;
using System.Linq;

namespace Print.RFID
{
    /// <summary>
    /// RFID module commands. 0x00 to 0x04 move labels and print, 0x38 to 0x3B handle card blocks,
    /// and 0x60 to 0x6C handle tag operations.
    /// </summary>
    public enum RFIDCommands
    {
        /// <summary>
        /// Gets information about printer status.
        /// </summary>
        GetState = 0x00,
        /// <summary>
        /// Move RFID forward to enter the RFID working area from the card transmission state. Usually the printing process 
        /// in this mode should have been executed in the server (application software)
        /// </summary>
        GotoRFIDArea = 0x01,
        /// <summary>
        /// The label will go back to the starting position for printing
        /// </summary>
        BackToPrintStartPosition = 0x02,
        Print = 0x03,

        ReadRFIDWriteFailedRecords = 0x04,

        /// <summary>
        /// <para>Add the Coolie device function to look up each hardware device information.</para>
        /// <para>Such as Manufacturers, Device ID and Firmware Version etc</para>
        /// </summary>
        ReadCardInfo = 0x38,

        ReadBlockInfo = 0x39,

        WriteBlockInfo = 0x3A,
        /// <summary>
        /// 打印中直接写
        /// </summary>
        WriteBlockInfoOnPrinting = 0x3B,

        InventoryOnce = 0x60,

        ReadTagInfo = 0x61,

        WriteTagInfo = 0x62,

        TagLock = 0x63,

        TagKill = 0x64,

        TxPowerSet = 0x65,

        FilterSet = 0x66,

        /// <summary>
        /// The filter variants apply the filter configured with FilterSet.
        /// </summary>
        FilterTagRead = 0x67,

        FilterTagWrite = 0x68,

        FilterTagLock = 0x69,

        FilterTagKill = 0x6a,

        WriteOnPrintingTag= 0x6B,

        TagContinuousInventory = 0x6c
    }
}
