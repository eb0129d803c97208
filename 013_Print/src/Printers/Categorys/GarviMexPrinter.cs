/*
 * Turns a label image into a list of USB command packages and sends them. The first package sets
 * speed, density and offset. Next comes the image as an ESC/POS GS v 0 raster block, with blank
 * top and bottom rows replaced by ESC J feed commands. FinishCmd closes the job. The path is
 * GetPrintDataList, then GetActualPrintItem, ImageToPrintContent, GetImageData, ImageToPrintData
 * and GetCompressedImageInfo. Print opens the device, sends through the inherited Send and closes
 * it. Separate helpers query the printer type, ribbon colour and status bits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Utils;
using USB;
using Common.Apps;

namespace Print.Printers.Categorys
{
    public class GarviMexPrinter : USBPrinter
    {
        /// <summary>
        /// Bit weights for the 8 pixels in one byte, with the leftmost pixel in the most
        /// significant bit.
        /// </summary>
        private int[] valueArr = new int[8] { 128, 64, 32, 16, 8, 4, 2, 1 };

        public GarviMexPrinter(string vPath)
            : base(vPath)
        {
        }

        /// <summary>
        /// Overrides the base defaults: print width 320, label width and height limits 60 to 2000,
        /// and 8 pixels per mm, which the inherited size math uses.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            //初始化设备信息
            DefaultName = "T32Series";//设备默认名称
            MaxPrintWidth = 320;
            MinLabelHeight = 60;
            MinLabelWidth = 60;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            IconPath = "pack://application:,,,/Print;component/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png");
            PixelCountPerMM = 8;
            PrintCmdMode = PrintCmdMode.Custom;
        }

        /// <summary>
        /// Accepts a reply only when it is 4 bytes long, echoes the first three query bytes and has
        /// a non-zero fourth byte, which is returned. Each rejected reply waits 100 ms and resends.
        /// After maxTryCount checks the result is null, and with maxTryCount 0 it is null without
        /// any check.
        /// </summary>
        public static int? GetPrinterType(IUsbDevice device, int maxTryCount = 10)
        {
            device.ClearReadChannel();
            var ret = device.WriteAndRead(MS_GetPrinterType, 500);
            for (int i = 0; i < maxTryCount; i++)
            {
                if (ret != null && ret.Length == 4)
                {
                    if (ret[0] == MS_GetPrinterType[0] && ret[1] == MS_GetPrinterType[1] && ret[2] == MS_GetPrinterType[2] && ret[3] != 0)
                    {
                        return ret[3];
                    }
                }
                Thread.Sleep(100);
                ret = device.WriteAndRead(MS_GetPrinterType, 500);
            }
            return null;
        }

        protected override PrinterError Print(PrintItem printItem)
        {
            UsbDevice.Open();
            // Builds every package before sending. The device stays open for the whole send and is
            // closed even when Send reports an error.
            var dataList = GetPrintDataList(printItem);
            var ret = Send(dataList);
            UsbDevice.Close(false);
            return ret;
        }

        /// <summary>
        /// 获取要打印的数据
        /// </summary>
        /// <returns></returns>
        public override List<byte[]> GetPrintDataList(PrintItem printItem)
        {
            // Replaces the item with its transformed copy, so rotation and offsets are already in
            // the image before it is rasterised.
            printItem = GetActualPrintItem(printItem);
            return ImageToPrintContent(printItem.Image, printItem.Density, printItem.Speed, printItem.PagerGapType);
        }

        public override int GetActualSpeed(int speed)
        {
            // Doubles the speed, so 3 becomes 6.
            return speed * 2;
        }

        public override int GetActualDensity(int density)
        {
            // Scales density 1–15 to tens. For example, 8 gives 80/15 ≈ 5.33, which rounds to 5
            // and returns 50, and 15 gives 100.
            return (int)(Math.Round(density * 10 / 15.0)) * 10;
        }

        protected virtual byte GetDefaultOffset()
        {
            return 0x96;
        }

        /// <summary>
        /// The first package is ESC @, then 0x1a 0x33 speed, 0x1a 0x35 density, 0x1a 0x37 offset,
        /// then three fixed 0x1a settings. Density and speed are cast to byte, so values above 255
        /// wrap. The image packages follow, and FinishCmd is always last.
        /// </summary>
        protected virtual List<byte[]> ImageToPrintContent(IImage bmp, int density, int speed, PaperGapType paperGapType)
        {
            var ret = new List<byte[]>();
            List<byte> printData = new List<byte>();
            byte tempDensity = (byte)density;
            byte tempSpeed = (byte)speed;
            byte printMode = 0x01;
            printData.AddRange(GetInitailzeCmd());
            printData.AddRange(new byte[] { 0x1a, 0x33, tempSpeed });
            printData.AddRange(new byte[] { 0x1a, 0x35, tempDensity });
            printData.AddRange(new byte[] { 0x1a, 0x37, GetDefaultOffset() });
            printData.AddRange(new byte[] { 0x1a, 0x38, printMode, 0x1a, 0x39, 0x00, 0x1a, 0x3a, 0x00 });
            ret.Add(printData.ToArray());
            ret.AddRange(GetImageData(bmp));
            ret.Add(FinishCmd);
            return ret;
        }

        protected virtual byte[] GetInitailzeCmd()
        {
            return InitailizeCmd;
        }

        /// <summary>
        /// 获取打印数据
        /// </summary>
        protected List<byte[]> GetImageData(IImage source, Color? targetColor = null)
        {
            List<byte[]> ret = new List<byte[]>();
            // Row width in bytes, rounded up and then padded to an even count. For example, 100 px
            // gives 13, padded to 14. ImageToPrintData pads the same way, so the byte offsets
            // agree.
            int byteCount = (int)Math.Ceiling(source.Width / 8.0);
            if (byteCount % 2 != 0)
            {
                byteCount++;
            }
            var allData = ImageToPrintData(source, targetColor);
            var imageInfo = GetCompressedImageInfo(byteCount, source.Height, allData);
            // At least one feed command is always sent first, even when the image starts with a
            // non-blank row.
            if (imageInfo.EmptyRowCountInHeader > 0)
            {
                ret.Add(GetEmptyLineCmd(imageInfo.EmptyRowCountInHeader));
            }
            else
            {
                ret.Add(GetEmptyLineCmd(1));
            }
            // When every row is blank, all rows count as header and the tail scan is skipped, so
            // this is 0 and no raster block is sent.
            var actualRowCount = source.Height - imageInfo.EmptyRowCountInHeader - imageInfo.EmptyRowCountInTail;
            if (actualRowCount > 0)
            {
                List<byte> bodyCmd = new List<byte>();
                // GS v 0 in mode 0, followed by width in bytes and row count, each as low/high
                // bytes. For example, 14 bytes by 300 rows gives 14, 0, 44, 1.
                bodyCmd.AddRange(new byte[] { 0x1d, 0x76, 0x30, 0x00 });
                int x = byteCount % 256;
                int xh = byteCount / 256;
                int y = actualRowCount % 256;
                int yh = actualRowCount / 256;
                bodyCmd.Add((byte)x);
                bodyCmd.Add((byte)xh);
                bodyCmd.Add((byte)y);
                bodyCmd.Add((byte)yh);
                ret.Add(bodyCmd.ToArray());
                byte[] actualImageData = new byte[actualRowCount * byteCount];
                var emptyByteCount =byteCount * imageInfo.EmptyRowCountInHeader;
                // Copies only the non-blank rows, starting after the header rows × byteCount
                // bytes.
                allData.CopyTo(emptyByteCount, actualImageData, 0, actualImageData.Length);
                ret.Add(actualImageData);
            }
            if (imageInfo.EmptyRowCountInTail > 0)
            {
               ret.Add(GetEmptyLineCmd(imageInfo.EmptyRowCountInTail));
            }
            return ret;
        }

        /// <summary>
        /// Splits a feed into ESC J pieces of at most 255 lines each. For example, 600 gives 255,
        /// 255, 90. A count of zero or less returns an empty array.
        /// </summary>
        protected byte[] GetEmptyLineCmd(int emptyLineCount)
        {
            List<byte> ret = new List<byte>();
            var tempEmptyCount = emptyLineCount;
            while (tempEmptyCount > 0)
            {
                ret.Add(0x1b);
                ret.Add(0x4a);
                if (tempEmptyCount > 255)
                {
                    ret.Add(255);
                    tempEmptyCount -= 255;
                }
                else
                {
                    ret.Add((byte)tempEmptyCount);
                    break;
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// 图片转为打印数据
        /// </summary>
        protected List<byte> ImageToPrintData(IImage bmp, Color? targetColor = null)
        {
            // A null image gives null rather than an empty list.
            if (bmp == null)
            {
                return null;
            }
            int width = bmp.Width;
            int height = bmp.Height;
            int x = (int)Math.Ceiling(width / 8.0);
            int y = height;
            if (x % 2 != 0)
            {
                x++;
            }
            List<byte> data = null;
            if (targetColor != null)
            {
                data = GetImageData(bmp, x, y, targetColor.Value);
            }
            else
            {
                data = GetImageData(bmp, x, y);
            }
            return data;
        }

        /// <summary>
        /// A pixel prints when its alpha is non-zero and it is not light in all three channels
        /// (each ≥150). Padding bytes beyond the image width stay 0 because nIndex stops at
        /// bmp.Width.
        /// </summary>
        private List<byte> GetImageData(IImage bmp, int x, int y)
        {
            List<byte> ret = new List<byte>();
            for (int j = 0; j < y; j++)
            {
                int nIndex = 0;
                for (int k = 0; k < x; k++)
                {
                    int lineData = 0;
                    for (int j2 = 0; j2 < 8 && nIndex < bmp.Width; j2++)
                    {
                        Color pixl = bmp.GetColor(nIndex, j);
                        if (pixl.A > 0 && !(pixl.R >= 150 && pixl.G >= 150 && pixl.B >= 150))
                        {
                            int num4 = valueArr[j2];
                            lineData += num4;
                        }
                        nIndex++;
                    }
                    ret.Add((byte)lineData);
                }
            }
            return ret;
        }

        /// <summary>
        /// A pixel prints only when its alpha is non-zero and each of R, G and B is within 10 of
        /// targetColor.
        /// </summary>
        private List<byte> GetImageData(IImage bmp, int x, int y, Color targetColor)
        {
            List<byte> ret = new List<byte>();
            for (int j = 0; j < y; j++)// j 代表 y 坐标
            {
                int count = 0;
                int nIndex = 0;
                for (int k = 0; k < x; k++)//k 代表 x 坐标
                {
                    int lineData = 0;
                    for (int j2 = 0; j2 < 8 && nIndex < bmp.Width; j2++)//j2 代表像素坐标, 8像素一个 byte
                    {
                        Color pixl = bmp.GetColor(nIndex, j);//argb
                        if (pixl.A != 0 && IsSimilar(pixl, targetColor))
                        {
                            int num4 = valueArr[j2];
                            lineData += num4;
                        }
                        count += 4;
                        nIndex++;
                    }
                    ret.Add((byte)lineData);
                }
            }
            return ret;
        }

        /// <summary>
        /// Counts all-zero rows of `column` bytes from the start, then from the end. The tail is
        /// counted only when some row is non-blank, so the two counts never overlap. For example,
        /// with column 2 and data [0,0, 0,0, 5,0, 0,0], header is 2 and tail is 1.
        /// </summary>
        protected virtual CompressedImageInfo GetCompressedImageInfo(int column, int row, List<byte> imageData)
        {
            CompressedImageInfo ret = new CompressedImageInfo();
            ret.ImageData = new List<byte[]>();
            for (int i = 0; i < imageData.Count; )
            {
                bool isEmpty = true;
                for (int j = 0; j < column; j++)
                {
                    if (imageData[i] != 0)
                    {
                        isEmpty = false;
                        break;
                    }
                    i++;
                }
                if (isEmpty)
                {
                    ret.EmptyRowCountInHeader++;
                }
                else
                {
                    break;
                }
            }
            if (ret.EmptyRowCountInHeader < row)
            {
                for (int i = 0; i < imageData.Count; )
                {
                    bool isEmpty = true;
                    for (int j = 0; j < column; j++)
                    {
                        if (imageData[imageData.Count - i - 1] != 0)
                        {
                            isEmpty = false;
                            break;
                        }
                        i++;
                    }
                    if (isEmpty)
                    {
                        ret.EmptyRowCountInTail++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Compares per channel with a tolerance of 10 and ignores alpha. For example, (250,0,0)
        /// matches Color.Red.
        /// </summary>
        protected static bool IsSimilar(Color color1, Color color2)
        {
            return IsSimilar(color1.R, color2.R) && IsSimilar(color1.G, color2.G) && IsSimilar(color1.B, color2.B);
        }

        private static bool IsSimilar(byte value1, byte value2)
        {
            return Math.Abs(value1 - value2) <= 10;
        }

        /// <summary>
        /// 获得当前打印机的碳带类型
        /// </summary>
        /// <returns></returns>
        public Color? GetPrinterRibbonColor()
        {
            // The reply must have at least two bytes and start with 0x81. The second byte
            // 0x0B–0x10 then selects black, red, blue, green, white or yellow. Anything else gives
            // null.
            var ret = UsbDevice.WriteAndRead(GetPrinterRibbonColrCmd, 2000);
            if (ret == null || ret.Length < 2)
            {
                return null;
            }
            if (ret[0] == 0x81)
            {
                switch (ret[1])
                {
                    case 0x0b:
                        return Color.Black;
                    case 0x0C:
                        return Color.Red;
                    case 0x0d:
                        return Color.Blue;
                    case 0x0e:
                        return Color.Green;
                    case 0x0F:
                        return Color.White;
                    case 0x10:
                        return Color.Yellow;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries up to 5 times with a 20000 ms timeout. Null or short replies sleep 500 ms before
        /// the next try, while replies without marker bits 7 and 15 set retry at once. Bits 3 and 4
        /// form a code: 0 idle, 1 busy, 2 print finished, 3 carve finished. For example, 0x91
        /// followed by 0x80 means out of paper and print finished. After five failures the result
        /// is null.
        /// </summary>
        public PrinterStateInfo GetPrinterState()
        {
            for (int i = 0; i < 5; i++)
            {
                var res = UsbDevice.WriteAndRead(GetPrinterStateCmd, 20000);
                if (res != null && res.Length >= 2)
                {
                    PrinterStateInfo printerState = new PrinterStateInfo();
                    BitArray ba = new BitArray(res);
                    if (ba[7] && ba[15])
                    {
                        printerState.IsOutOfPaper = ba[0];
                        printerState.IsOverHeat = ba[1];
                        printerState.IsPrintHeaderError = ba[2];
                        int num = 0;
                        if (ba[3])
                        {
                            num++;
                        }
                        if (ba[4])
                        {
                            num += 2;
                        }
                        switch (num)
                        {
                            case 0:
                                printerState.IsBusy = false;
                                break;
                            case 1:
                                printerState.IsBusy = true;
                                break;
                            case 2:
                                printerState.IsPrintFinished = true;
                                break;
                            case 3:
                                printerState.IsCarveFinished = true;
                                break;
                            default:
                                break;
                        }
                        printerState.IsLidOpened = ba[5];
                        return printerState;
                    }
                    continue;
                }
                Thread.Sleep(500);
            }
            return null;
        }


        /// <summary>
        /// Type query sent by GetPrinterType. A valid reply echoes its first three bytes.
        /// </summary>
        protected static readonly byte[] MS_GetPrinterType = { 0x12, 0x53, 0x41, 0x1b, 0x40 };

        protected static readonly byte[] InitailizeCmd = { 0x1b, 0x40 };//初始化打印机
        /// <summary>
        /// Sent as the last package of every job built by ImageToPrintContent.
        /// </summary>
        protected static readonly byte[] FinishCmd = new byte[4] { 0x1d, 0x56, 0x42, 0x00 };//打印完成
        protected static readonly byte[] PrintOnlyCmd = { 0x1a, 0x23, 0x09 };      //打印（不切刀）
        protected static readonly byte[] PrintAndCarvingCmd = { 0x1a, 0x23, 0x0d };     //打印并切刀
        protected static readonly byte[] CarvingOnlyCmd = { 0x1a, 0x23, 0x05 };      //切刀

        protected static readonly byte[] GetPrinterRibbonColrCmd = new byte[] { 0x1D, 0x49, 0x36, 0x22 };

        /// <summary>
        /// Status query read by GetPrinterState, whose reply is decoded as a bit field.
        /// </summary>
        protected static readonly byte[] GetPrinterStateCmd = new byte[] { 0x10, 0x04, 0x04 };

        protected static readonly byte[] BackToOriganPoint = new byte[] { 0x1b, 0x6e, 0x41, 0x90 };

    }
}
