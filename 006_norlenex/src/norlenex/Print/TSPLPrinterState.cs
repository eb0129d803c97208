/*
 * Printer status values as bit flags: 0x01 head opened, 0x02 paper jam, 0x04 out of paper, 0x08
 * out of ribbon, 0x10 pause, 0x20 printing, 0x80 other error.
 */
namespace norlenex.Print
{
    public enum TSPLPrinterState
    {
        Normal = 0x00,
        HeadOpened = 0x01,
        PaperJam = 0x02,
        PaperJamAndHeadOpened = 0x03,
        OutOfPaper = 0x04,
        OutOfPaperAndHeadOpened = 0x05,
        OutOfRibbon = 0x08,
        OutOfRibbonAndHeadOpened = 0x09,
        OutOfRibbonAndPaperJam = 0x0A,
        OutOfRibbonAndPaperJamAndHeadOpened = 0x0B,
        /// <summary>
        /// Combined states add their flags, e.g. 0x08 + 0x04 = 0x0C; a value such as 0x06 has no
        /// named member, though it still casts to this type.
        /// </summary>
        OutOfRibbonAndOutOfPaper = 0x0C,
        OutOfRibbonAndOutOfPaperAndHeadOpened = 0x0D,
        Pause = 0x10,
        Printing = 0x20,
        OtherError = 0x80
    }
}
