/*
 * Configures a 300 mm wide printer at 11.8 dots per mm and checks it for errors with an ASCII
 * status query. WaitForPrinterReady asks for up to 3 error bytes and maps the lowest set bit from
 * 2 upward to LastError. With no bit set it reports ready.
 */
using System;
using Utils;
using Common.Apps;
using System.Collections;
using System.Text;
using Print.Series;
using Print.Printers.Categorys;

namespace Print.Printers
{
    /// <summary>
    /// 打印宽度300mm，其他技术指标参照 T3200
    /// </summary>
    public class T3300 : WidePrinter
    {
        public T3300(string vPath)
            : base(vPath)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            // At 11.8 dots per mm, the 300 mm maximum is 3540 dots.
            PixelCountPerMM = 11.8;
            DefaultName = "T3300";
            DefaultDensity = 5;
            MinDensity = 0;
            MaxDensity = 18;
            MaxPrintWidth = 300;
            PrintPosition = PrintPosition.Center;
            MinLabelHeight = 60;
            MinLabelWidth = 60;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultMarginRight = -1;
            IconPath = String.Format("{0}{1}", "pack://application:,,,/Print;component/",
                  AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true));
            PrintCmdMode = PrintCmdMode.Custom;
            SeriesType = PrinterSeriesType.WidePrinterSeries;
        }

        /// <summary>
        /// 获取机器获取机器状态失败尝试的次数
        /// </summary>
        /// <returns></returns>
        protected virtual int GetMaxTryGetStateCount()
        {
            return 5;
        }

        /// <summary>
        /// 等待打印机返回打印完成
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            int time = 0;//超时计时器
            // Every path inside the loop returns, so each call makes only one status check.
            // timeOut matters only when it is 0 or less, which skips the check and reports
            // Offlined.
            while (time < timeOut)
            {
                //如果发现掉线，就不用一直等下去。
                if (State == PrinterState.Offline) return false;

                time += 10;
                UsbDevice.ClearReadChannel();
                byte[] response = UsbDevice.WriteAndRead(Encoding.ASCII.GetBytes("&ER&"), 2000);
                int tryCount = 0;
                int maxTryGetStateCount = GetMaxTryGetStateCount();
                // Retries only a null reply, 300 ms apart, clearing the read channel each time.
                while (response == null && tryCount < maxTryGetStateCount)
                {
                    System.Threading.Thread.Sleep(300);
                    UsbDevice.ClearReadChannel();
                    response = UsbDevice.WriteAndRead(Encoding.ASCII.GetBytes("&ER&"), 2000);
                    tryCount++;
                }
                if (response != null && response.Length >= 1)
                {
                    // At most 3 bytes are read as bits, with byte 0 holding bits 0–7. For example,
                    // {0x00, 0x04} sets bit 10 and gives LastError = (PrinterError)10; bits 0 and
                    // 1 are ignored.
                    int length = 3;
                    if (response.Length < length)
                    {
                        length = response.Length;
                    }
                    byte[] data = new byte[length];
                    for (int i = 0; i < length; i++)
                    {
                        data[i] = response[i];
                    }
                    var bits = new BitArray(data);
                    for (int i = 2; i < bits.Length; i++)
                    {
                        if (bits[i])
                        {
                            LastError = (PrinterError)i;
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    // An empty reply after retries counts as offline.
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }
            LastError = PrinterError.Offlined;
            return false;
        }
    }
}
