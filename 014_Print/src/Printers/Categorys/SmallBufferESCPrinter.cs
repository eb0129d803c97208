/*
 * Sends ESC raster labels to a printer with a small receive buffer, feeding it only as many row
 * packets as it reports room for. GetPrintDataList turns the bitmap into a label-parameter packet,
 * one packet per pixel row, and two closing commands. Send then repeatedly asks GetBufferRowCount
 * for the free row count and writes that many packets in one USB write. WaitForPrinterReady polls
 * the ESC status byte until the printer reports neither busy nor error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using USB;

using Utils;

using System.Threading;

using System.Drawing;

namespace Print.Printers.Categorys
{
    /// <summary>
    /// 小缓冲ESC打印机
    /// </summary>
    public class SmallBufferESCPrinter : ESCPrinter
    {
        public SmallBufferESCPrinter(string vPath)
            : base(vPath)
        {

        }

        #region 初始化
        /// <summary>
        /// 初始化默认属性
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // With these values, Send caps each write at 256 packets, and GetBufferRowCount waits
            // until at least 64 rows are free.
            MaxPackageRowCount = 256;

            MinPackageRowCount = 64;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 每包最大行数
        /// </summary>
        public int MaxPackageRowCount { get; protected set; }

        /// <summary>
        /// 每包最小行数
        /// </summary>
        public int MinPackageRowCount { get; protected set; }
        #endregion

        #region 重写

        /// <summary>
        /// 重设send
        /// </summary>
        /// <param name="packages"></param>
        /// <returns></returns>
        protected override PrinterError Send(List<byte[]> packages)
        {
            int index = 0;

            while (index < packages.Count)
            {
                /// <summary>
                /// 剩余行数
                /// </summary>
                int? rowCount = GetBufferRowCount();

                if (rowCount == null)
                {
                    return PrinterError.UnknowError;
                }

                List<byte> currentPackage = new List<byte>();

                // Free rows above the maximum are capped, so a report of 1000 sends 256 packets in
                // one write and a report of 100 sends 100. The first package is the label header,
                // and it counts as one row here.
                if (rowCount >= MaxPackageRowCount)
                {
                    rowCount = MaxPackageRowCount;
                }

                for (int i = 0; i < rowCount.Value && index < packages.Count; i++)
                {
                    currentPackage.AddRange(packages[index]);

                    index++;
                }
                // Packets are concatenated into a single USB write with a 20-second timeout; a
                // failed write ends the job as UnknowError.
                if (!UsbDevice.Write(currentPackage.ToArray(), 20000))
                {
                    return PrinterError.UnknowError;
                }
            }

            return PrinterError.NoError;
        }

        /// <summary>
        /// 获取缓冲区剩余行数
        /// </summary>
        /// <param name="maxTime"></param>
        /// <returns></returns>
        protected virtual int? GetBufferRowCount(int maxTime = 60000)
        {
            /// <summary>
            /// 剩余缓冲区行数
            /// </summary>
            int rowCount = 0;

            DateTime now = DateTime.Now;

            while (rowCount == 0)
            {
                // Both the outer and the inner loop measure wall time from the first call, so
                // maxTime bounds all retries together.
                if ((DateTime.Now - now).TotalMilliseconds > maxTime)
                {
                    return null;
                }

                byte[] response = UsbDevice.WriteAndRead(ESCCommandBytes.GetBufferRowCount, 20000);

                // Only a reply of exactly two bytes is accepted; anything else is requested again
                // after one second.
                while (response == null || response.Length != 2)
                {
                    if ((DateTime.Now - now).TotalMilliseconds > maxTime)
                    {
                        return null;
                    }

                    Thread.Sleep(1000);

                    response = UsbDevice.WriteAndRead(ESCCommandBytes.GetBufferRowCount, 20000);
                }

                // The count is little-endian, so bytes 0x2C and 0x01 give 44 + 256 = 300 free
                // rows.
                rowCount = response[0] + response[1] * 256;

                // Below the minimum, the printer is queried again at once with no pause, until it
                // reports enough room or time runs out.
                if (rowCount < MinPackageRowCount)
                {
                    rowCount = 0; continue;
                }
                return rowCount;
            }
            return null;
        }


        public override List<byte[]> GetPrintDataList(PrintItem printItem)
        {
            List<byte[]> packages = new List<byte[]>();

            /// <summary>
            /// 实际打印数据
            /// </summary>
            var image = GetActualPrintBitmap(printItem);

            //Margin为毫米
            double unit = PixelCountPerMM;

            ///纸张宽度 实际点阵数
            int realWidth = (int)Math.Ceiling(image.Width / unit);
            ///点阵宽度 
            int byteWidth = realWidth;

            ///点阵高度
            int byteHeight = image.Height;

            // realWidth is the image width divided by PixelCountPerMM and rounded up, and it also
            // serves as the number of data bytes per row. At 8 pixels per millimetre, a 384-pixel
            // image gives 48 bytes that cover all 384 pixels.
            List<Byte> bytes = new List<byte>();

            byte pageIndex = 1;

            byte pageCount = 1;

            var total = TotalPageCount;

            var current = CurrentPageIndex;

            int realTotalPage = total;

            int realCurrentPage = current;

            // Page numbers are sent as single bytes, so jobs over 255 pages wrap. With 600 pages,
            // pages before 510 report a total of 255 and later pages report 90, and page 520
            // reports 520 % 255 + 1 = 11. The pageIndex byte carries the total and pageCount
            // carries the current page plus one.
            if (total > 255)
            {
                if (current < total - total % 255)
                {
                    realTotalPage = 255;
                }
                else
                {
                    realTotalPage = total % 255;
                }
                realCurrentPage = current % 255;
            }
            current++;

            pageIndex = (byte)realTotalPage;

            pageCount = (byte)(realCurrentPage + 1);


            byte isStatistics = 0;

            #region pl
            int height = image.Height;
            int heightH = height / 256;
            int heightL = height % 256;
            int hGap = 0;
            int hGapL = hGap % 256;
            int hGapH = hGap / 256;
            bytes.AddRange(ESCCommandBytes.SetLabelParameters);
            bytes.Add((byte)heightL);
            bytes.Add((byte)heightH);
            bytes.Add((Byte)hGapL);
            bytes.Add((Byte)hGapH);
            bytes.Add((Byte)realWidth);
            bytes.Add(isStatistics);
            bytes.Add(pageIndex);
            bytes.Add(pageCount);

            #endregion

            #region 偏移数据

            // The offset is (realWidth + 2) times the row count, written least significant byte
            // first. For 48 bytes by 300 rows it is 15000, sent as 0x98, 0x3A, 0, 0.
            int OffsetByte = ((realWidth + 2) * image.Height);

            var OffsetByte0 = OffsetByte / (256 * 256 * 256);

            var OffsetByte1 = (OffsetByte - OffsetByte0 * 256 * 256 * 256) / (256 * 256);

            var OffsetByte2 = (OffsetByte - OffsetByte0 * 256 * 256 * 256 - OffsetByte1 * 256 * 256) / 256;

            var OffsetByte3 = OffsetByte % 256;


            bytes.Add((byte)OffsetByte3);
            bytes.Add((byte)OffsetByte2);
            bytes.Add((byte)OffsetByte1);
            bytes.Add((byte)OffsetByte0);
            #endregion

            packages.Add(bytes.ToArray());

            // Bit masks for pixel columns 0 to 7 within each byte, most significant bit first.
            int[] factors = new int[] { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };

            for (int i = 0; i < image.Height; i++)
            {
                //单行
                List<byte> lineBytes = new List<byte>();

                lineBytes.AddRange(ESCCommandBytes.PrintLine);

                lineBytes.Add((byte)realWidth);

                int hindex = 0;

                int index = 0;

                for (int j = 0; j < realWidth; j++)
                {
                    int dataByte = 0;

                    // A pixel is printed when it is not fully transparent and any colour channel
                    // is below 150. The inner loop stops at the image edge, so the last byte of a
                    // row is zero-padded.
                    for (int j2 = 0; j2 < 8 && index < image.Width; j2++)
                    {
                        index++;

                        Color color = image.GetColor(index - 1, i);

                        if (color.A > 0 && (color.R < 150 || color.G < 150 || color.B < 150))
                        {
                            int factor = factors[j2];

                            dataByte += factor;
                        }
                        hindex += 3;
                    }
                    lineBytes.Add((byte)dataByte);
                }
                packages.Add(lineBytes.ToArray());
            }

            // After all rows, the printer is told to feed to the next gap and is then
            // re-initialised.
            packages.Add(ESCCommandBytes.GoToNextGap);

            packages.Add(ESCCommandBytes.Initialize);

            return packages;
        }
        #endregion
        protected override int GetMaxTryGetStateCount()
        {
            // With the one-second sleep in WaitForPrinterReady, 60 retries allow about a minute
            // for a missing status reply.
            return 60;
        }
        #region 优化
        /// <summary>
        /// 等待打印机准备完毕
        /// </summary>
        /// <param name="timeOut"></param>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            int time = 0;

            // Pending bytes are cleared first so the first status read is not taken from an old
            // reply.
            UsbDevice.ClearReadChannel();

            while (time < timeOut)
            {
                if (State == PrinterState.Offline)
                {
                    return false;
                }

                // Elapsed time grows by 10 per poll rather than by the time actually spent, so the
                // default 60000 allows 6000 polls.
                time += 10;

                byte[] response = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 1000);

                int tryGetState = 0;

                int maxTryGetState = GetMaxTryGetStateCount();

                while (response == null && tryGetState < maxTryGetState)
                {
                    Thread.Sleep(1000);

                    if (State == PrinterState.Offline)
                    {
                        return false;
                    }

                    response = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 1000);

                    tryGetState++;
                }
                if (response != null && response.Length >= 1)
                {
                    byte[] data = new byte[] { response[0] };

                    BitArray state = new BitArray(data);

                    //0704 改为第4位报错，才报错
                    if (state[4])
                    {
                        OnError();

                        return false;
                    }

                    // Bits 2 and 5 of the status byte mean the printer is not ready yet, so the
                    // loop sleeps 100 ms and polls again. Any other status with bit 4 clear counts
                    // as ready.
                    if (state[2])
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    if (state[5])
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    return true;
                }
                else
                {
                    // A non-null but empty reply is reported as Offlined, as is a missing reply
                    // after all retries.
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }
            LastError = PrinterError.Offlined;


            return false;
        }
        #endregion
    }
}
