/*
 * Describes an ESC thermal printer model and how it waits for a job to finish. WaitForPrinterReady
 * repeatedly asks for a one-byte state, retrying failed reads, and checks the fault, printing and
 * canceled bits. When the fault bit is set it calls HasError, which requests the detailed error
 * bytes and maps the first set bit to LastError. A false result means the caller should read
 * LastError.
 */
using Drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Collections;
using System.Threading;
using norlenex.Util;
using Utils;
using norlenex.USB;
using norlenex.Print.Series;
using norlenex.Print.Printers.Categorys;

namespace norlenex.Print.Printers
{
    /// <summary>
    /// T型热敏ESC，PT50, PT20
    /// </summary>
    public class PT20 : ESCPrinter
    {
        public PT20(string vid, string pid)
            : base(vid, pid)
        {
        }
        /// <summary>
        /// 默认属性
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT20";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            MaxPrintWidth = 50;  //mm
            IconPath = "pack://application:,,,/Print;component/Images/PT20.png";
            PrintPosition = PrintPosition.Right;
            SeriesType = PrinterSeriesType.Q20Series;
        }

        #region GetState  获取打印机状态

        /// <summary>
        /// 等待打印机返回打印完成
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            // time grows by 10 per pass, not by elapsed milliseconds, so the default 60000 allows
            // 6000 passes however long each read and retry takes.
            int time = 0;//超时计时器
            while (time < timeOut)
            {
                //如果发现掉线，就不用一直等下去。
                if (State == PrinterState.Offline)
                {
                    return false;
                }
                time += 10;
                UsbDevice.ClearReadChannel();
                byte[] response = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                int tryCount = 0;
                int maxTryGetStateCount = GetMaxTryGetStateCount();
                // Retries while the read fails or returns more than one byte, up to
                // GetMaxTryGetStateCount times, 100 ms apart. If retries run out with a longer
                // reply, its first byte is still used below.
                while ((response == null || response.Length > 1) && tryCount < maxTryGetStateCount)
                {
                    if (response == null)
                    {
                        LogUtil.Info("获取状态失败");
                    }
                    System.Threading.Thread.Sleep(100);
                    UsbDevice.ClearReadChannel();
                    response = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                    tryCount++;
                }
                if (response != null && response.Length >= 1)
                {
                    byte[] data = new byte[] { response[0] };
                    var bits = new BitArray(data);
                    // BitArray numbers bits from the least significant, so bits[4] is 0x10,
                    // bits[5] is 0x20 and bits[6] is 0x40. The fault bit is checked first and wins
                    // over the others.
                    if (bits[4]) //主状态4表示主状态为故障
                    {
                        //0表示无打印头,其他非零值表示有打印头
                        if (HasError()) //仔细分析主状态为故障的情况
                        {
                            return false;
                        }
                        else
                        {
                            //无打印头
                            return true;
                        }
                    }
                    else if (bits[5])//主状态为[1]表示打印中
                    {
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }
                    else if (bits[6])
                    {
                        LastError = PrinterError.PrintCanceled;
                        return false;
                    }
                    return true;
                }
                else
                {
                    // A null or empty reply after all retries is reported as offline.
                    LastError = PrinterError.Offlined;//离线
                    return false;
                }
            }
            LastError = PrinterError.Offlined;//离线
            return false;
        }

        /// <summary>
        /// Makes up to 5 retries, 300 ms apart, while the reply is null. At most the first 3 bytes
        /// are read as 24 bits, with byte 0 giving bits 0–7. Bits 0 and 1 are skipped, and the
        /// lowest set bit from 2 becomes the error code: {0x00, 0x02} sets bit 9, so LastError =
        /// (PrinterError)9. No reply or no set bit returns false.
        /// </summary>
        protected virtual bool HasError()
        {
            UsbDevice.ClearReadChannel();
            byte[] response = UsbDevice.WriteAndRead(ESCCommandBytes.GetError, 2000);
            int tryCount = 0;
            int maxTryGetStateCount = 5;
            while (response == null && tryCount < maxTryGetStateCount)
            {
                System.Threading.Thread.Sleep(300);
                UsbDevice.ClearReadChannel();
                response = UsbDevice.WriteAndRead(ESCCommandBytes.GetError, 2000);
                tryCount++;
            }
            if (response != null && response.Length >= 1)
            {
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
                        return true;
                    }
                }

            }
            return false;
        }
        #endregion

    }
}
