/*
 * Printer status bits: head opened 1, paper jam 2, out of paper 4, out of ribbon 8, pause 16,
 * printing 32 and other error 128. Combined members are sums, such as 8 + 4 + 1 = 13.
 */
namespace Print
{
    public enum TSPLPrinterState
    {
        Normal = 0,
        HeadOpened = 1,
        PaperJam = 2,
        PaperJamAndHeadOpened = 1 + 2,
        OutOfPaper = 4,
        OutOfPaperAndHeadOpened = 4 + 1,
        OutOfRibbon = 8,
        OutOfRibbonAndHeadOpened = 8 + 1,
        OutOfRibbonAndPaperJam = 8 + 2,
        OutOfRibbonAndPaperJamAndHeadOpened = 8 + 2 + 1,
        OutOfRibbonAndOutOfPaper = 8 + 4,
        OutOfRibbonAndOutOfPaperAndHeadOpened = 8 + 4 + 1,
        /// <summary>
        /// Only the low four bits have combined members, so a value mixing Pause, Printing or
        /// OtherError with other bits has no named member.
        /// </summary>
        Pause = 16,
        Printing = 32,
        OtherError = 128
    }
}
