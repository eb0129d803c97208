/*
 * Command bytes for the print protocol: row data (plain or RLE), paper feed moves, task setup,
 * cached label updates and task control.
 */
namespace Print.PrintCmds
{
    public enum NorlenexPrintCmd
    {
        EmptyRow = 0x15, //走纸
        PrintRow = 0x16,
        PrintRleRow = 0x18,
        GoToGap = 0x0C,
        GoToFullCut = 0x0D,

        /// <summary>
        /// Codes from 0x80 up act on the task; those below send rows or move paper.
        /// </summary>
        SetTaskInfo = 0x80,
        RepeatLastRow = 0x81,
        SetChangePrintTaskInfo = 0x82,

        /// <summary>
        /// 基于内部编码协议的标签缓存数据更新，无须额外创建缓冲区空间
        /// </summary>
        UpdateRow = 0x83,
        /// <summary>
        /// 基于内部编码协议的RLE标签缓存数据更新，无须额外创建缓冲区空间
        /// </summary>
        UpdateRleRow = 0x84,
        PrintUpdatedLabel = 0x85,

        CancelPrintTask = 0x86,
        GetPrinterState = 0x87
    }
}
