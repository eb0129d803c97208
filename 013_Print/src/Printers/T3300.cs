/*
 * Configures a wide-format printer model and overrides its readiness check. WaitForPrinterReady
 * sends the &ER& status command and retries the read while nothing comes back. It then turns the
 * first set bit from index 2 upward in the first three reply bytes into LastError.
 */
using System.Collections;
using System.Threading;
using Print.Printers.Categorys;
using Print.Series;
using Utils;

namespace Print.Printers
{
    /// <summary>
    /// T3300
    /// </summary>
    public class T3300 : WidePrinter
    {
        public T3300(string vPath)
            : base(vPath)
        { }
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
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
            IconPath = "pack://application:,,,/Print;component/"
                      + Common.Apps.AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png");
            PrintCmdMode = PrintCmdMode.Custom;
            SeriesType = PrinterSeriesType.WidePrinterSeries;
        }
        /// <summary>
        /// Caps the extra status reads in WaitForPrinterReady; it is virtual so subclasses can
        /// change it.
        /// </summary>
        protected virtual int GetMaxTryGetStateCount()
        {
            return 15;
        }
        /// <summary>
        /// Every pass of the loop ends in a return, so the body runs once unless timeOut is zero or
        /// less, which yields Offlined without any query.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            int totalTime = 0;
            byte[] cmd = GetAscIIBytesByString("&ER&");

            while (totalTime < timeOut)
            {
                if (State == PrinterState.Offline)
                {
                    return false;
                }
                totalTime += 10;//单位ms

                UsbDevice.ClearReadChannel();
                UsbDevice.Write(cmd, 10000);
                Thread.Sleep(ReadTimeSpan);
                byte[] datas = UsbDevice.Read();

                int tryReadCount = 0;
                int tryReadMaxCount = GetMaxTryGetStateCount();
                // Only a null read is retried, each time clearing the read channel, resending the
                // command and waiting ReadTimeSpan. An empty array stops the retries and is
                // reported as Offlined.
                while (datas == null && tryReadCount < tryReadMaxCount)
                {
                    UsbDevice.ClearReadChannel();
                    UsbDevice.Write(cmd, 10000);
                    Thread.Sleep(ReadTimeSpan);
                    datas = UsbDevice.Read();
                    if (datas != null) { break; }
                    tryReadCount++;
                }

                if (datas != null && datas.Length > 0)
                {
                    // At most the first three bytes (24 bits) are examined, and bits 0 and 1 are
                    // ignored. For example, a reply 0x04,0x00,0x00 sets bit 2 and gives LastError
                    // (PrinterError)2, while 0x03 alone returns true.
                    int readLength = 3;
                    if (datas.Length < readLength)
                        readLength = datas.Length;
                    var vData = new byte[readLength];
                    System.Array.Copy(datas, vData, readLength);

                    BitArray bits = new BitArray(vData);

                    for (int i = 2; i < bits.Count; i++)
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
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }
            LastError = PrinterError.Offlined;
            return false;
        }
    }
}
