/*
 * Holds the raw byte sequences sent to the printer for reset, feed to gap, cut, status query and
 * job cancel, plus the byte that opens every reply packet.
 */
namespace Print.PrintCmds
{
    public class NorlenexPrintCmdBytes
    {
        // 回调的命令标识
        public const byte CallbackFlag = 0x0A;

        // 清空打印机缓存区
        public static readonly byte[] ClearBuffer = new byte[] { 0x1B, 0x40 };
        // 前进到标签纸
        public static readonly byte[] GoToGap = new byte[] { 0x0C };
        // 标签纸切割
        public static readonly byte[] GoToFullCut = new byte[] { 0x0D };

        // 获取打印机状态
        public static readonly byte[] GetPrinterState = new byte[] { 0x87 };

        //取消当前打印任务
        public static readonly byte[] CancelPrintTask = { 0x86 };
    }
}
