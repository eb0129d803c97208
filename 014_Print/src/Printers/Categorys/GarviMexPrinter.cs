/*
 * Drives a USB printer by splitting one print job into a list of packets. First comes a setup
 * packet with speed, density, offset and media settings. Next come a paper feed for blank leading
 * rows, a raster command holding only the non-blank rows, and a feed for blank trailing rows.
 * FinishCmd comes last. Print opens the device, sends these packets through Send and closes it
 * again. Separate query methods read the printer type, ribbon colour and state flags from the
 * replies to fixed commands, retrying when replies are missing or malformed.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using norlenex.Util;
using Print;
using IImage = norlenex.Util.IImage;

namespace norlenex.Print.Printers.Categorys
{
    public class GarviMexPrinter : USBPrinter
    {
        public GarviMexPrinter(string vid, string pid)
            : base(vid, pid)
        { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "T32Series";

            MaxPrintWidth = 320;

            MinLabelHeight = 60;
            MinLabelWidth = 60;

            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            IconPath = string.Format("{0}{1}", "pack://application:,,,/Print;component/", AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true));

            PixelCountPerMM = 8.00;

            PrintCmdMode = PrintCmdMode.Custom;
        }

        #region 获取打印机类型

        protected static readonly byte[] MS_GetPrinterType = new byte[] { 0x12, (byte)'S', (byte)'A', 0x1B, 0x40 };
        /// <summary>
        /// 获取打印机类型
        /// </summary>
        public static int? GetPrinterType(USB.IUsbDevice device, int maxTryCount = 10)
        {
            // A valid reply is four bytes whose first three echo the query and whose fourth is
            // nonzero; that fourth byte is the type. Up to maxTryCount checks follow, each
            // re-querying 100 ms later. The method returns null if none matches, and with
            // maxTryCount 0 the first reply is never checked.
            device.ClearReadChannel();
            byte[] buffer = device.WriteAndRead(MS_GetPrinterType, 500);
            for (int i = 0; i < maxTryCount; i++)
            {
                if (buffer != null && buffer.Length == 4)
                {
                    if (buffer[0] == MS_GetPrinterType[0] && buffer[1] == MS_GetPrinterType[1] && buffer[2] == MS_GetPrinterType[2] && buffer[3] != 0)
                        return buffer[3];
                }
                System.Threading.Thread.Sleep(100);
                buffer = device.WriteAndRead(MS_GetPrinterType, 500);
            }
            return null;
        }
        #endregion

        protected static readonly byte[] InitailizeCmd = new byte[] { 0x1B, (byte)'@' };
        protected static readonly byte[] FinishCmd = new byte[] { 0x1D, 0x56, (byte)'B', 0x00 };
        protected static readonly byte[] PrintOnlyCmd = new byte[] { 0x1A, (byte)'#', 0x09 };
        protected static readonly byte[] PrintAndCarvingCmd = new byte[] { 0x1A, (byte)'#', 0x0D };
        protected static readonly byte[] CarvingOnlyCmd = new byte[] { 0x1A, (byte)'#', 0x05 };
        protected static readonly byte[] GetPrinterRibbonColrCmd = new byte[] { 0x1D, (byte)'I', (byte)'6', 0x22 };
        protected static readonly byte[] GetPrinterStateCmd = new byte[] { 0x10, 0x04, 0x04 };
        protected static readonly byte[] BackToOriganPoint = new byte[] { 0x1B, (byte)'n', (byte)'A', 0x90 };
        /// <summary>
        /// The device is open only for the duration of one Send of all packets for the item.
        /// </summary>
        protected override PrinterError Print(PrintItem printItem)
        {
            UsbDevice.Open();
            var data = GetPrintDataList(printItem);

            var result = Send(data);
            UsbDevice.Close();
            return result;
        }

        public override List<byte[]> GetPrintDataList(PrintItem printItem)
        {
            // The adjusted item replaces the argument, so the image, density and speed used below
            // are the transformed values.
            printItem = GetActualPrintItem(printItem);
            return ImageToPrintContent(printItem.Image, printItem.Density, printItem.Speed, printItem.PagerGapType);
        }
        public override int GetActualSpeed(int speed)
        {
            // Speed level is doubled; for example, 3 is sent as 6.
            return speed * 2;
        }
        public override int GetActualDensity(int density)
        {
            // Density is scaled by 10/15, rounded, then multiplied by ten. For example, 8 gives
            // 5.33, which rounds to 5, so the result is 50.
            return (int)Math.Round(((double)density) * 10 / 15) * 10;
        }
        protected virtual byte GetDefaultOffset()
        {
            // Value sent with the 0x1A 0x37 setting in ImageToPrintContent. Subclasses may
            // override it.
            return 150;
        }
        /// <summary>
        /// The first packet holds the init command followed by six three-byte settings in a fixed
        /// order. Density and speed are cast to byte, so values above 255 wrap. The image packets
        /// and FinishCmd follow as separate entries.
        /// </summary>
        protected virtual List<byte[]> ImageToPrintContent(IImage bmp, int density, int speed, PaperGapType paperGapType)
        {
            List<byte[]> result = new List<byte[]>();
            List<byte> cmdBytes = new List<byte>();
            byte densityCmd = (byte)density;
            byte speedCmd = (byte)speed;
            byte mediaTypeCmd = 1;

            cmdBytes.AddRange(GetInitailzeCmd());
            cmdBytes.AddRange(new byte[] { 0x1A, 0x33, speedCmd });//print speed
            cmdBytes.AddRange(new byte[] { 0x1A, 0x35, densityCmd });//print density
            cmdBytes.AddRange(new byte[] { 0x1A, 0x37, GetDefaultOffset() });
            cmdBytes.AddRange(new byte[] { 0x1A, 0x38, mediaTypeCmd, 0x1A, 0x39, 0x00, 0x1A, 0x3A, 0x00 });
            result.Add(cmdBytes.ToArray());
            result.AddRange(GetImageData(bmp));
            result.Add(FinishCmd);
            return result;
        }

        protected virtual byte[] GetInitailzeCmd()
        {
            return InitailizeCmd;
        }

        protected List<byte[]> GetImageData(IImage source, Color? targetColor = null)
        {
            List<byte[]> result = new List<byte[]>();

            // Rows are padded to an even byte count, matching ImageToPrintData. For example, 121
            // px gives ceil(121/8) = 16 bytes, while 113 px gives 15, which is padded to 16.
            int width = (int)Math.Ceiling(source.Width / 8.0);

            if (width % 2 != 0) //补齐每行的长度为偶数
                width++;

            var imageData = ImageToPrintData(source, targetColor);
            var compressInfo = GetCompressedImageInfo(width, source.Height, imageData);

            // Blank top rows become a paper feed instead of raster data. When there are none, a
            // one-row feed is still sent.
            if (compressInfo.EmptyRowCountInHeader > 0)
            {
                result.Add(GetEmptyLineCmd(compressInfo.EmptyRowCountInHeader));
            }
            else
            {
                result.Add(GetEmptyLineCmd(1));
            }

            var shouldPrintRowCount = source.Height - compressInfo.EmptyRowCountInHeader - compressInfo.EmptyRowCountInTail;

            // Nothing is rastered when every row is blank. Otherwise the raster header carries
            // bytes per row and row count, each as a low/high byte pair.
            if (shouldPrintRowCount > 0)
            {
                List<byte> printDataCmd = new List<byte>();
                printDataCmd.AddRange(new byte[] { 0x1d, (byte)'v', (byte)'0', 0 });
                int left4 = width % 256;
                int right4 = width / 256;

                int left = shouldPrintRowCount % 256;
                int right = shouldPrintRowCount / 256;
                printDataCmd.Add((byte)left4);
                printDataCmd.Add((byte)right4);
                printDataCmd.Add((byte)left);
                printDataCmd.Add((byte)right);
                result.Add(printDataCmd.ToArray());

                byte[] buffer = new byte[shouldPrintRowCount * width];
                var start = (width * compressInfo.EmptyRowCountInHeader);

                // Copying skips the blank head rows. With 16 bytes per row and 3 blank rows, it
                // starts at byte 48 and takes exactly the printed rows.
                imageData.CopyTo(start, buffer, 0, buffer.Length);
                result.Add(buffer);
            }

            if (compressInfo.EmptyRowCountInTail > 0)
            {
                result.Add(GetEmptyLineCmd(compressInfo.EmptyRowCountInTail));
            }

            return result;
        }

        /// <summary>
        /// Each feed command carries at most 255 rows, so larger counts are split. For example, 600
        /// gives feeds of 255, 255 and 90. Zero or a negative count gives an empty array.
        /// </summary>
        protected byte[] GetEmptyLineCmd(int emptyLineCount)
        {
            List<byte> buffer = new List<byte>();
            var tempEmptyLineCount = emptyLineCount;
            while (tempEmptyLineCount > 0)
            {
                buffer.Add(0x1B);
                buffer.Add((byte)'J');
                if (tempEmptyLineCount > 255)
                {
                    buffer.Add(255);
                    tempEmptyLineCount -= 255;
                }
                else
                {
                    buffer.Add((byte)tempEmptyLineCount);
                    break;
                }
            }
            return buffer.ToArray();
        }

        protected List<byte> ImageToPrintData(IImage bmp, Color? targetColor = null)
        {
            // A null image gives a null list. x uses the same even padding as GetImageData, so row
            // offsets agree.
            if (bmp == null)
                return null;

            int width = bmp.Width;
            int height = bmp.Height;
            int x = (int)Math.Ceiling(width / 8.0);
            int y = height;

            if (x % 2 != 0) //补齐每行的长度为偶数
                x++;

            List<byte> buffer = null;
            if (targetColor.HasValue)
            {
                buffer = GetImageData(bmp, x, y, targetColor.Value);
            }
            else
            {
                buffer = GetImageData(bmp, x, y);
            }
            return buffer;
        }

        /// <summary>
        /// Bit masks for the eight pixels of one byte, with the leftmost pixel in the high bit.
        /// </summary>
        int[] valueArr = new int[] { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };

        private List<byte> GetImageData(IImage bmp, int x, int y)
        {
            List<byte> datas = new List<byte>();
            for (int i = 0; i < y; i++)
            {
                var bmpWidth = 0;

                for (int j = 0; j < x; j++)
                {
                    int value = 0;

                    // Pixels past the bitmap width leave their bits zero, so padding bytes are
                    // zero. A visible pixel is a dot when any channel is below 150.
                    for (int k = 0; k < 8 && bmpWidth < bmp.Width; k++)
                    {
                        var color = bmp.GetColor(bmpWidth, i);
                        if (color.A > 0 && (color.R < 150 || color.G < 150 || color.B < 150))
                        {
                            int valueTemp = valueArr[k];
                            value += valueTemp;
                        }
                        bmpWidth++;
                    }

                    datas.Add((byte)value);
                }
            }

            return datas;
        }

        private List<byte> GetImageData(IImage bmp, int x, int y, Color targetColor)
        {
            List<byte> datas = new List<byte>();
            for (int i = 0; i < y; i++)
            {
                var bmpWidth = 0;

                for (int j = 0; j < x; j++)
                {
                    int value = 0;

                    // Same layout as the other overload, but a visible pixel is a dot only when
                    // every channel is within 10 of targetColor.
                    for (int k = 0; k < 8 && bmpWidth < bmp.Width; k++)
                    {
                        var color = bmp.GetColor(bmpWidth, i);
                        if (color.A != 0 && IsSimilar(color, targetColor))
                        {
                            int valueTemp = valueArr[k];
                            value += valueTemp;
                        }
                        bmpWidth++;
                    }

                    datas.Add((byte)value);
                }
            }

            return datas;
        }

        public Color? GetPrinterRibbonColor()
        {
            var buffer = UsbDevice.WriteAndRead(GetPrinterRibbonColrCmd, 2000);
            // The reply must be at least two bytes and start with 0x81. The second byte selects
            // one of six colours, and any other code gives null.
            if (buffer != null && buffer.Length >= 2)
            {
                if (buffer[0] == 0x81)
                {
                    switch (buffer[1])
                    {
                        case 0x0B:
                            return Colors.Black;
                        case 0x0C:
                            return Colors.Red;
                        case 0x0D:
                            return Colors.Blue;
                        case 0x0E:
                            return Colors.Green;
                        case 0x0F:
                            return Colors.White;
                        case 0x10:
                            return Colors.Yellow;
                        default: break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Counts blank rows from the top, then from the bottom, checking column bytes per row and
        /// stopping at the first nonzero byte. The bottom scan is skipped when every row is blank,
        /// so no row is counted twice. For example, in 10 rows where rows 0-1 and 8-9 are zero,
        /// head is 2, tail is 2, and 6 rows are printed.
        /// </summary>
        protected virtual CompressedImageInfo GetCompressedImageInfo(int column, int row, List<byte> imageData)
        {
            CompressedImageInfo result = new CompressedImageInfo();
            result.ImageData = new List<byte[]>();

            int bi = 0;
            while (bi < imageData.Count)
            {
                bool isEmpty = true;
                for (int j = 0; j < column; j++)
                {
                    if (imageData[bi] != 0)
                    {
                        isEmpty = false;
                        break; //如果当前行有数据，退出此次循环
                    }
                    bi++;
                }
                if (isEmpty)
                {
                    result.EmptyRowCountInHeader++;
                }
                else
                    break;
            }

            if (result.EmptyRowCountInHeader < row)
            {
                bi = 0;
                while (bi < imageData.Count)
                {
                    bool isEmpty = true;
                    for (int j = 0; j < column; j++)
                    {
                        if (imageData[(imageData.Count - bi - 1)] != 0)
                        {
                            isEmpty = false;
                            break; //如果当前行有数据，退出此次循环
                        }
                        bi++;
                    }
                    if (isEmpty)
                    {
                        result.EmptyRowCountInTail++;
                    }
                    else
                        break;
                }
            }

            return result;
        }

        protected static bool IsSimilar(Color color1, Color color2)
        {
            // Alpha is ignored. For example, (250, 5, 8) is similar to (255, 0, 0), but (200, 0,
            // 0) is not, since 55 > 10.
            return IsSimilar(color1.R, color2.R) && IsSimilar(color1.G, color2.G) && IsSimilar(color1.B, color2.B);
        }

        private static bool IsSimilar(byte value1, byte value2)
        {
            return Math.Abs(value1 - value2) <= 10;
        }

        public PrinterStateInfo GetPrinterState()
        {
            // Makes up to five queries. A reply missing or shorter than two bytes waits 500 ms
            // before the next try. A reply without both bit 7 and bit 15 set is retried at once,
            // because continue skips the sleep. The method returns null after five rejected
            // replies.
            for (int i = 0; i < 5; i++)
            {
                var buffer = UsbDevice.WriteAndRead(GetPrinterStateCmd, 20000);

                if (buffer != null && buffer.Length >= 2)
                {
                    PrinterStateInfo result = new PrinterStateInfo();
                    System.Collections.BitArray arr = new System.Collections.BitArray(buffer);
                    if (!arr[7] || !arr[15]) //主板感应器位置，第八位 等于0，第16位等于0
                        continue;

                    result.IsOutOfPaper = arr[0];
                    result.IsOverHeat = arr[1];
                    result.IsPrintHeaderError = arr[2];
                    int tempValue = 0;
                    if (arr[3])
                        tempValue++;
                    if (arr[4])
                        tempValue += 2;

                    // Bits 3 and 4 form a two-bit code: 0 means idle, 1 means busy, 2 means print
                    // finished and 3 means carve finished.
                    switch (tempValue)
                    {
                        case 0:
                            result.IsBusy = false;
                            break;
                        case 1:
                            result.IsBusy = true;
                            break;
                        case 2:
                            result.IsPrintFinished = true;
                            break;
                        case 3:
                            result.IsCarveFinished = true;
                            break;
                    }
                    result.IsLidOpened = arr[5];
                    return result;
                }
                System.Threading.Thread.Sleep(500);
            }
            return null;
        }
    }
}
