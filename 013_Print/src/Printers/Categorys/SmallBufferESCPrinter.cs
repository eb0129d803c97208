/*
 * Prints label images on an ESC printer with a small receive buffer by sending rows only as fast
 * as the printer reports free space. GetPrintDataList turns the image into a label-parameter
 * header package, one package per pixel row and two trailing commands. Send then writes these
 * packages in batches whose size comes from GetBufferRowCount, capped at MaxPackageRowCount.
 * WaitForPrinterReady polls the state byte and retries a silent device up to
 * GetMaxTryGetStateCount times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using USB;
using Utils;

namespace Print.Printers.Categorys
{
    public class SmallBufferESCPrinter : ESCPrinter
    {
        public SmallBufferESCPrinter(string vPath) : base(vPath) { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // A batch holds at most 256 packages, and a free count below 64 is treated as no
            // space.
            MaxPackageRowCount = 256;
            MinPackageRowCount = 64;
        }

        public int MaxPackageRowCount
        {
            get;
            protected set;
        }

        public int MinPackageRowCount
        {
            get;
            protected set;
        }

        /// <summary>
        /// Each batch counts packages, not bytes, and the header package counts as one. With 300
        /// packages and a reported free count of 1000, the first write carries 256 packages and the
        /// second, after a fresh query, the remaining 44. A failed query or write returns
        /// UnknowError after the earlier batches have already gone out.
        /// </summary>
        protected override PrinterError Send(global::System.Collections.Generic.List<byte[]> packages)
        {
            int index = 0;
            while (index < packages.Count)
            {
                int? count = GetBufferRowCount();
                if (count == null)
                {
                    return PrinterError.UnknowError;
                }

                List<byte> temp = new List<byte>(); //承装缓存还有剩余空间的字节长度

                count = ((count > MaxPackageRowCount) ? MaxPackageRowCount : count);

                for (int i = 0; i < count && index < packages.Count; i++)
                {
                    temp.AddRange(packages[index]);
                    index++;
                }

                var isSuccess = UsbDevice.Write(temp.ToArray(), 20000);
                if (!isSuccess)
                {
                    return PrinterError.UnknowError;
                }
            }
            return PrinterError.NoError;
        }

        /// <summary>
        /// Queries the free row count until it reaches MinPackageRowCount, or returns null once
        /// maxTime ms have passed. A reply must be exactly 2 bytes and is read low byte first: 40
        /// 01 gives 64 + 256 = 320. Bad replies are retried every second, while a count below the
        /// minimum is queried again at once with no pause.
        /// </summary>
        protected virtual int? GetBufferRowCount(int maxTime = 60000)
        {
            int bufferCount = 0; //标记剩余容量
            DateTime dateTime = DateTime.Now;
            while (bufferCount == 0)  //没有可用空间
            {
                if ((DateTime.Now - dateTime).TotalMilliseconds > maxTime)
                {
                    return null;
                }

                byte[] responseData = UsbDevice.WriteAndRead(ESCCommandBytes.GetBufferRowCount, 20000);
                while (responseData == null || responseData.Length != 2)
                {
                    if ((DateTime.Now - dateTime).TotalMilliseconds > maxTime)
                    {
                        return null;
                    }
                    Thread.Sleep(1000);
                    responseData = UsbDevice.WriteAndRead(ESCCommandBytes.GetBufferRowCount, 20000);
                }

                bufferCount = (responseData[0] + responseData[1] * 256);

                if (bufferCount < MinPackageRowCount) //最小阈值
                {
                    bufferCount = 0;
                }
                else
                {
                    return bufferCount;
                }
            }

            return null;
        }

        /// <summary>
        /// 返回指令 不含GS25*(印字打印命令)
        /// </summary>
        /// <param name="printItem"></param>
        /// <returns></returns>
        public override List<byte[]> GetPrintDataList(PrintItem printItem)
        {
            var dataList = new List<byte[]>();

            IImage bitmap = GetActualPrintBitmap(printItem);

            // The width is divided down, so pixels past the last full group of 8 are not encoded:
            // a 390-pixel row gives 48 bytes.
            int rowByteCount = (int)bitmap.Width / 8;

            var bufferDataStream = new List<byte>(); //数据包打印

            byte serialNo = (byte)1;
            byte printTotal = (byte)1;

            int total = this.TotalPageCount;
            int current = this.CurrentPageIndex;
            int wholeZheCount = total; //当前张数
            int singleZhangCurrent = current; //单张页数

            // Totals above 255 are split into blocks of 255 so each count fits in one byte. With
            // 600 labels, index 100 lies before 600 − 90 = 510, giving 255 and printTotal 101.
            // Index 520 falls in the last block, giving 90 and a printTotal of 520 % 255 + 1 = 11.
            if (wholeZheCount > 255)
            {
                if (current < (wholeZheCount - wholeZheCount % 255))
                {
                    wholeZheCount = 255; //当前总共页数按照255为界限一个包，最多打印255条。
                }
                else
                {
                    wholeZheCount = wholeZheCount % 255;
                }
                singleZhangCurrent = current % 255;  //单张页码
            }
            current++;

            serialNo = (byte)wholeZheCount;
            printTotal = (byte)(singleZhangCurrent + 1);  //这一数据中含有这个标签的总张数


            byte printMode = 0x00; //保持上次打印模式，(实测)无中间层一次打印的第一包(设置页面长度)最好以 1A 06 的形式发送。(彻底不行换 1A 03)

            int printLength = bitmap.Height;
            int length_H = printLength / 256;
            int length_L = printLength % 256;

            int gap = 0;   //打印头到撕纸位置的距离。有色带的打印机必须设定此值

            int gap_L = gap % 256;
            int gap_H = (int)gap / 256;

            bufferDataStream.AddRange(ESCCommandBytes.SetLabelParameters);  //设置标签参数  1A 06

            bufferDataStream.Add((byte)length_L); //有意义的距离 16进制数
            bufferDataStream.Add((byte)length_H);

            bufferDataStream.Add((byte)gap_L);
            bufferDataStream.Add((byte)gap_H);

            bufferDataStream.Add((byte)rowByteCount); // 纸张宽度
            bufferDataStream.Add(printMode);  // 打印模式
            bufferDataStream.Add(serialNo);  // 一张纸重复打印次数
            bufferDataStream.Add(printTotal);  // 总共需要打印纸张剩余次数

            // The four size bytes are little-endian: 48 bytes per row and 240 rows give 50 × 240 =
            // 12000, sent as E0 2E 00 00.
            int length = ((int)rowByteCount + 2) * bitmap.Height;
            int length4 = (int)length / 16777216;
            int length3 = (int)(length - length4 * 16777216) / 65536;
            int length2 = (int)(length - length4 * 16777216 - length3 * 65536) / 256;
            int length1 = (int)(length) % 256;

            bufferDataStream.Add((byte)length1);  // 总共需要的字节数 2
            bufferDataStream.Add((byte)length2);  // 总共需要的字节数 2
            bufferDataStream.Add((byte)length3);
            bufferDataStream.Add((byte)length4);

            dataList.Add(bufferDataStream.ToArray());


            int[] magicNumberArray = { 128, 64, 32, 16, 8, 4, 2, 1 };


            for (int FI = 0; FI < bitmap.Height; FI++)
            {
                List<byte> FIByteList = new List<byte>();

                FIByteList.AddRange(ESCCommandBytes.PrintLine); //1C 73 9b
                FIByteList.Add((byte)rowByteCount); //  个体打印的话。原始匹配数 9B

                int byteRGB = 0; //当前块的总和里的位置
                int colorPointCount = 0; //剩余多少点不读数

                for (int s = 0; s < rowByteCount; s++)
                {
                    int byteValue = 0;
                    for (int d = 0; d < 8 && colorPointCount < bitmap.Width; d++)
                    {

                        colorPointCount++;

                        Color pointColor = bitmap.GetColor(colorPointCount - 1, FI);

                        // Pixels are packed most significant bit first. A bit is set for any pixel
                        // that is not fully transparent and is not light in all three channels
                        // (each at least 150).
                        if (pointColor.A > 0 && !(pointColor.R >= 150 && pointColor.G >= 150 && pointColor.B >= 150))
                        {
                            int aByteValue = magicNumberArray[d];
                            byteValue += aByteValue;
                        }

                        byteRGB += 3;
                    }

                    FIByteList.Add((byte)byteValue);
                }

                dataList.Add(FIByteList.ToArray());
            }

            dataList.Add(ESCCommandBytes.GoToNextGap);
            dataList.Add(ESCCommandBytes.Initialize);

            return dataList;
        }

        protected override int GetMaxTryGetStateCount()
        {
            return 60;
        }

        /// <summary>
        /// Clears the read channel first so an old reply is not taken as the answer. Each outer
        /// pass adds only 10 to the elapsed count, so the timeout counts passes rather than real
        /// time. A device that stays silent through GetMaxTryGetStateCount retries, 300 ms apart,
        /// sets LastError to Offlined. In the first state byte, bit 4 calls OnError and fails, bits
        /// 2 and 5 wait 100 ms and poll again, and any other value means ready.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            int passed = 0;
            UsbDevice.ClearReadChannel();
            while (passed < timeOut)
            {
                if (State == PrinterState.Offline)
                    return false;
                passed += 10;
                byte[] data = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 1000);

                var flag = 0;
                var maxTryGetStateCount = GetMaxTryGetStateCount();
                while (data == null && flag < maxTryGetStateCount)
                {
                    System.Threading.Thread.Sleep(300);

                    if (State == PrinterState.Offline)
                        return false;

                    data = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 1000);
                    ++flag;
                }

                if (data != null && data.Length >= 1)
                {
                    var temp = new byte[1];
                    temp[0] = data[0];
                    System.Collections.BitArray bitArray = new System.Collections.BitArray(temp);

                    if (bitArray[4])//盖子打开
                    {
                        OnError();
                        return false;
                    }

                    if (bitArray[2])//上层盒盖打开
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }

                    if (bitArray[5])   //转子锁定状态
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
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
