namespace Print.PrintCmds
{
    /// <summary>
    /// Read from byte 3 of a reply frame by NorlenexCmdDataPack.Parse.
    /// </summary>
    public enum NorlenexCallbackCmd
    {
        /// <summary>
        /// 打印机状态已改变 01
        /// </summary>
        PrinterStateChanged = 0x01,
        /// <summary>
        /// 打印进度已改变 02
        /// </summary>
        PrintProgressChanged = 0x02,
        /// <summary>
        /// 当前打印任务已取消 03
        /// </summary>
        TaskCanceled = 0x03
    }
}
