/*
 * Builds and sends print jobs for a USB printer that uses an ASCII "&tag&" command format.
 * GetPrintData renders the page bitmap. GetImageData packs each row into bytes at 1 bit per pixel,
 * counts runs of identical rows instead of resending them, and RLE-compresses each row it sends.
 * GetPrintCmd then wraps that data in setup tags. Send writes the finished array in one USB write,
 * and SendDataXp writes it in 32-byte chunks with reconnect retries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using USB;
using Utils;

namespace Print.Printers.Categorys
{
    public class WidePrinter : USBPrinter
    {
        /// <summary>
        /// With value 1, GetPrintCmd emits the "&amp;WH&amp;" paper tag; 0 would select
        /// "&amp;YH&amp;".
        /// </summary>
        private int LabelType = 1;
        /// <summary>
        /// Bit weights for the 8 pixels in a byte: the leftmost pixel goes in the high bit, so
        /// pixels 0 and 7 black give 128 + 1 = 129.
        /// </summary>
        private int[] valueArr = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };
        /// <summary>
        /// 小于此灰度值的算成黑色,发送数据使用
        /// </summary>
        protected int PrintColorFlag = 150;

        public WidePrinter(string vPath) : base(vPath) { }

        /// <summary>
        /// Calls the base first, then replaces its paper list so only None, Black and Hole are
        /// offered; Gap is left out.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.PaperTypes = new List<PaperGapType>();
            this.PaperTypes.Add(PaperGapType.None);
            this.PaperTypes.Add(PaperGapType.Black);
            this.PaperTypes.Add(PaperGapType.Hole);
        }

        /// <summary>
        /// 用于XP系统的发送
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        private bool WaitForPrinterReadyXP(int timeOut = 60000)
        {
            // Returns true without waiting, so a retry in SendDataXp rewrites right after
            // reopening the device.
            return true;
        }

        /// <summary>
        /// Binds the USB device used for all writes to this printer's VPath.
        /// </summary>
        protected override IUsbDevice CreateUsbDevice()
        {
            return new PtPrintUsbDevice(VPath);
        }

        /// <summary>
        /// Hides the base member with the same name. It splits data into 32-byte chunks; 70 bytes
        /// go as 32, 32 and 6. After a failed write, each retry closes the device, sleeps 100 ms,
        /// reopens it and rewrites with a 10 s timeout. After 3 failed retries it returns Offlined.
        /// </summary>
        private new PrinterError SendDataXp(byte[] data)
        {
            // 为适应4800款式，故改为32字节
            int dataLength = 32;
            byte[] sendData = new byte[dataLength];
            int sendCount = 0;
            Utils.LogUtil.Debug("数据总数：" + data.Length);
            while (sendCount < data.Length)
            {
                int remindLength = data.Length - sendCount;
                int trueSendLength = dataLength;
                // Only the final chunk is shorter than 32 bytes. Reallocating to its exact size
                // stops Write from sending stale bytes left from the previous chunk.
                if (remindLength < sendData.Length)
                {
                    trueSendLength = remindLength;
                    sendData = new byte[remindLength];
                }
                Array.Copy(data, sendCount, sendData, 0, trueSendLength);
                if (!UsbDevice.Write(sendData, 60000))
                {
                    LogUtil.Debug("发送失败：" + data.Length + "|已发数据：" + sendCount);
                    int tryCount = 3;
                    int tryFrequency = 0;
                    while (IsOnline && tryFrequency < tryCount)
                    {
                        UsbDevice.Close();
                        System.Threading.Thread.Sleep(100);
                        UsbDevice.Open();

                        if (WaitForPrinterReadyXP(60000))
                        {
                            if (UsbDevice.Write(sendData, 10000))
                            {
                                break;
                            }
                            else
                            {
                                tryFrequency++;
                            }
                        }
                    }
                    if (tryFrequency >= tryCount)
                    {
                        return PrinterError.Offlined;
                    }
                }
                // sendData.Length always equals the number of bytes just copied, so the offset
                // lands exactly at data.Length.
                sendCount += sendData.Length;
            }
            LogUtil.Debug("已完成发送数据总数：" + sendCount);
            return PrinterError.NoError;
        }

        /// <summary>
        /// Sends the whole command in one write with a 60 s timeout and no retry. Any failure is
        /// reported as Offlined.
        /// </summary>
        protected override PrinterError Send(byte[] data)
        {
            bool success = UsbDevice.Write(data, 60000);
            if (success)
                return PrinterError.NoError;
            else
            {
                return PrinterError.Offlined;
            }
        }

        /// <summary>
        /// Always requests one copy. Height comes before width here, matching GetPrintCmd's
        /// parameter order.
        /// </summary>
        public override byte[] GetPrintData(PrintItem printItem)
        {
            IImage actualPrintBitmap = GetActualPrintBitmap(printItem);
            byte[] data = GetImageData(actualPrintBitmap);
            int drawingHeight = actualPrintBitmap.Height;
            int drawingWidth = actualPrintBitmap.Width;
            return GetPrintCmd(drawingHeight, drawingWidth, data, printItem.Density, printItem.Speed, 1);
        }

        private byte[] GetPrintCmd(int height, int width, byte[] imageData, int density, int speed, int copy)
        {
            List<byte> dataList = new List<byte>();
            int drawingHeight = height;
            int drawingWidth = width;
            // Rounds the width down to a multiple of 8 so it matches the row bytes from
            // GetImageData; 203 dots becomes 200.
            int lineDrawingWidth = (int)(drawingWidth - drawingWidth % 8.0);
            dataList.AddRange(Encoding.ASCII.GetBytes("&WK&"));//清空缓冲区
            // Clamps the copy count to 1–99, so 0 becomes 1 and 150 becomes 99.
            dataList.AddRange(Encoding.ASCII.GetBytes(string.Format("&DY&{0}", Math.Min(99, Math.Max(1, copy)))));//打印份数
            dataList.AddRange(Encoding.ASCII.GetBytes(string.Format("&G{0}K{1}&", drawingHeight, lineDrawingWidth)));//标签长宽
            dataList.AddRange(Encoding.ASCII.GetBytes(LabelType == 0 ? "&YH&" : "&WH&"));//黑标纸或间隙纸
            dataList.AddRange(Encoding.ASCII.GetBytes(string.Format("&H{0}&", density)));//热敏头温度
            dataList.AddRange(Encoding.ASCII.GetBytes(string.Format("&S{0}&", speed)));//打印速度

            // The image data sits between the compression-on and compression-off tags, so these
            // tags must stay around it in this order.
            dataList.AddRange(Encoding.ASCII.GetBytes("&YK&"));//打开压缩
            dataList.AddRange(Encoding.ASCII.GetBytes("&KW&0&"));//打周围框框
            dataList.AddRange(imageData);//图片数据
            dataList.AddRange(Encoding.ASCII.GetBytes("&YJ&"));//关闭压缩
            dataList.AddRange(Encoding.ASCII.GetBytes("&WJ&"));//打印文件

            return dataList.ToArray();
        }

        /// <summary>
        /// Processes rows in slices of 400. Each slice's first and last rows are always sent, and
        /// any pending repeat count is flushed before a slice's last row, so no count carries past
        /// a slice or the end of the image.
        /// </summary>
        protected byte[] GetImageData(IImage bmp)
        {
            List<byte> data = new List<byte>();
            int jobWidth = bmp.Width;
            int jobHeight = bmp.Height;

            // Only floor(width/8) whole bytes are kept; for width 203, the 3 rightmost pixels are
            // dropped.
            int rowWidth = (int)Math.Floor((float)jobWidth / 8);
            int spliceHeight = 400;
            int spliceCount = jobWidth;
            // The extra pass handles the leftover rows. Height 1000 gives slices of 400, 400 and
            // 200, while height 800 breaks on the empty third pass.
            int loopCount = (int)Math.Floor((float)jobHeight / spliceHeight);
            int spliceRemHeight = jobHeight % spliceHeight;
            loopCount++;

            byte[] lastrow = new byte[rowWidth];  //上一行
            byte[] newrow = new byte[rowWidth]; //新建行
            uint rle_rep = 0;

            for (int i = 0; i < loopCount; i++)
            {
                int spliceRowCount = 0;
                if (loopCount - 1 == i)
                {
                    if (spliceRemHeight <= 0)
                    {
                        break;
                    }
                    else
                    {
                        spliceRowCount = spliceRemHeight;
                    }
                }
                else
                {
                    spliceRowCount = spliceHeight;
                }
                for (int j = 0; j < spliceRowCount; j++)
                {


                    // Absolute row index: slice 1, row 5 is row 405.
                    int height = i * spliceHeight + j;
                    newrow = new byte[rowWidth];



                    int spliceIndex = 0;//横截数据索引

                    for (int k = 0; k < rowWidth; k++)
                    {
                        int spliceData = 0;
                        for (int m = 0; m < 8; m++)
                        {
                            if (spliceIndex >= spliceCount)
                            {
                                break;
                            }

                            Color color = bmp.GetColor(spliceIndex, height);

                            if(IsBlack(color))
                            {
                                int value = valueArr[m];
                                spliceData += value;
                            }
                            spliceIndex++;
                        }
                        newrow[k] = (byte)spliceData;
                    }

                    // 判断是否重复行
                    if (lastrow.SequenceEqual(newrow) && j > 0 && (j != spliceRowCount - 1))//中间行
                    {
                        rle_rep++;
                    }
                    else
                    {
                        if (rle_rep != 0)
                        {
                            byte[] crnumN = Encoding.ASCII.GetBytes(string.Format("&KH&0&    {0}&", rle_rep));
                            data.AddRange(crnumN);
                            rle_rep = 0;
                        }
                        byte[] dat3 = ToRleRowDataArray(newrow);
                        // Sends the raw row when RLE would not be shorter. Both forms use the same
                        // "&HA&{length}&" header; an all-zero 25-byte row compresses to 2 bytes.
                        if (dat3.Length >= newrow.Length)
                        {
                            byte[] dat4 = Encoding.ASCII.GetBytes(string.Format("&HA&{0}&", newrow.Length));
                            data.AddRange(dat4);
                            data.AddRange(newrow);
                        }
                        else
                        {
                            byte[] dat4 = Encoding.ASCII.GetBytes(string.Format("&HA&{0}&", dat3.Length));
                            data.AddRange(dat4);
                            data.AddRange(dat3);
                        }

                        // Copies the row into lastrow instead of keeping a reference. Only sent
                        // rows update it, and skipped rows equal it anyway.
                        newrow.CopyTo(lastrow, 0);
                    }
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Fully transparent pixels count as white. Otherwise each channel is scaled by 255/A, and
        /// the pixel is black if any scaled channel falls below PrintColorFlag. Opaque
        /// (200,100,200) is black, but A=128 with 100 in every channel scales to about 199 and is
        /// white.
        /// </summary>
        protected virtual bool IsBlack(Color color)
        {
            if (color.A > 0)
            {

                double a = 255.0 / color.A;

                return (color.R * a < PrintColorFlag) || (color.G * a < PrintColorFlag) || (color.B * a < PrintColorFlag);
            }
            else
                return false;
        }

        /// <summary>
        /// Encodes a run of 2–63 equal bytes as (192 + count, value). A single byte above 192 gets
        /// a 193 prefix so it cannot be read as a count, and other single bytes pass through
        /// unchanged. Example: {0,0,0,200,5} becomes {195,0,193,200,5}. srcData must hold at least
        /// one byte.
        /// </summary>
        private static byte[] ToRleRowDataArray(byte[] srcData)
        {
            var result = new List<byte>();
            int repeatcount = 1;
            byte lastvalue = srcData[0];
            for (int i = 1; i < srcData.Length; i++)
            {
                // Capping runs at 63 keeps the count byte at or below 255; 70 zeros become
                // {255,0,199,0}.
                if (srcData[i] == lastvalue && repeatcount < 63)
                {
                    repeatcount++;
                }
                else
                {
                    if (repeatcount == 1)
                    {
                        if (lastvalue > 192)
                        {
                            result.Add(193);
                        }
                    }
                    else
                    {
                        int num2 = repeatcount + 192;
                        result.Add((byte)num2);
                    }
                    result.Add(lastvalue);
                    lastvalue = srcData[i];
                    repeatcount = 1;
                }
                // Adds the 193 prefix for a final single byte above 192 when the array has more
                // than one byte. The one-byte case is handled after the loop.
                if (i == (srcData.Length - 1))
                {
                    if (repeatcount == 1)
                    {
                        if (lastvalue > 192)
                        {
                            result.Add(193);
                        }
                    }
                }
            }
            if (repeatcount > 1)
            {
                int num4 = repeatcount + 192;
                result.Add((byte)num4);
                result.Add(lastvalue);
            }
            else
            {
                if (srcData.Length == 1 && lastvalue > 192)
                {
                    result.Add(193);
                }
                result.Add(lastvalue);
            }
            return result.ToArray();
        }
    }
}
