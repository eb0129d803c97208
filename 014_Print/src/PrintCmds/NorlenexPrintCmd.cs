namespace Print.PrintCmds
{
    /// <summary>
    /// Norlenex command codes. GoToGap, GoToFullCut, CancelPrintTask and GetPrinterState use the
    /// same bytes as NorlenexPrintCmdBytes.
    /// </summary>
    public enum NorlenexPrintCmd
    {
        /// <summary>
        /// 空行 15
        /// </summary>
        EmptyRow = 0x15,
        /// <summary>
        /// 打印一行点阵数据 16
        /// </summary>
        PrintRow = 0x16,
        /// <summary>
        /// 打印压缩后的一行点阵数据 18
        /// </summary>
        PrintRleRow = 0x18,
        /// <summary>
        /// 前进到间隙 0C
        /// </summary>
        GoToGap = 0x0C,
        /// <summary>
        /// 前进到切割位置 0D
        /// </summary>
        GoToFullCut = 0x0D,

        #region 未实现

        /// <summary>
        /// 打印任务附加数据 80
        /// </summary>
        SetTaskInfo = 0x80,
        /// <summary>
        /// 模拟打印重复一行 81
        /// </summary>
        RepeatLastRow = 0x81,

        /// <summary>
        /// 设置重新打印的任务附加数据 82
        /// </summary>
        SetChangePrintTaskInfo = 0x82,
        /// <summary>
        /// 模拟打印 - 重印期间更新要打印的行 83
        /// </summary>
        UpdateRow = 0x83,
        /// <summary>
        /// 模拟打印 - 重印期间更新要打印RLE压缩的行 84
        /// </summary>
        UpdateRleRow = 0x84,
        /// <summary>
        /// 模拟打印 - 重印当前标签 85
        /// </summary>
        PrintUpdatedLabel = 0x85,
        #endregion

        /// <summary>
        /// 取消当前的打印任务 86
        /// </summary>
        CancelPrintTask = 0x86,
        /// <summary>
        /// 获取打印机状态 87
        /// </summary>
        GetPrinterState = 0x87,
        
    }
}
