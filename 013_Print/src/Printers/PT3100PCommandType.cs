/*
 * Command codes for the PT3100P protocol, from buffer handling and starting a print to queries and
 * settings.
 */
namespace Print.Printers
{
    public enum PT3100PCommandType
    {
        ClearBuffer = 0x21,             //清除打印机缓冲区
        WriteBuffer = 0x22,             //向打印机缓冲区写数据
        StartPrint = 0x2F,              //启动打印
        GetPaperSize = 0x51,            //获取打印机实际纸张尺寸
        /// <summary>
        /// 0x5_ codes query, 0x61 writes settings, 0x8_ codes read model and firmware.
        /// </summary>
        GetPrinterState = 0x52,         //获取打印机当前状态
        UpdateSetting = 0x61,           //更新打印机配置
        GetPrinterModel = 0x80,         //获取打印机型号
        GetPrinterVersion = 0x81,        //获取打印机固件版本
    }
}
