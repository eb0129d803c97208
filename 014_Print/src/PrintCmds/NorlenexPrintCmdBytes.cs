namespace Print.PrintCmds
{
    /// <summary>
    /// Raw byte sequences for Norlenex commands. The single-byte ones match NorlenexPrintCmd
    /// values.
    /// </summary>
    public class NorlenexPrintCmdBytes
    {
        /// <summary>
        /// First byte of every reply frame, checked by NorlenexCmdDataPack.IsValidData.
        /// </summary>
        public const byte CallbackFlag = 0x0A;
        /// <summary>
        /// 清除打印机缓存 1B 40
        /// </summary>
        public static readonly byte[] ClearBuffer = new byte[] { 0x1B, 0x40 };
        /// <summary>
        /// 前进到间隙 0C
        /// </summary>
        public static readonly byte[] GoToGap = new byte[] { 0x0C };
        /// <summary>
        /// 前进到切割位置 0D
        /// </summary>
        public static readonly byte[] GoToFullCut = new byte[] { 0x0D };
        /// <summary>
        /// 获取打印机状态 87
        /// </summary>
        public static readonly byte[] GetPrinterState = new byte[] { 0x87 };
        /// <summary>
        /// 取消当前的打印任务 86
        /// </summary>
        public static readonly byte[] CancelPrintTask = new byte[] { 0x86 };
    }
}
