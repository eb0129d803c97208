/*
 * Drives a USB label printer through its own command set. GetActualPrintItem rotates the item's
 * image and crops it to the printable area in pixels. GetPrintData turns that bitmap into one
 * label-parameter header followed by one line command per pixel row, at one bit per pixel. Send
 * pushes the packets one at a time and polls the printer state between them. WaitForPrinterReady
 * and OnError share LastError: the status bits decide whether to keep waiting, stop on an error,
 * or fill LastError from the error reply.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Utils;

namespace Print.Printers.Categorys
{
    public class ESCPrinter : USBPrinter
    {
        /// <summary>
        /// Cache for GetMaxBufferSize. It stays null until the first query, and after that the
        /// device is not asked again.
        /// </summary>
        protected int? _maxBufferSize = null;
        /// <summary>
        /// Threshold for IsBlack: a colour channel, after alpha scaling, that falls below this
        /// value makes the pixel a dot. It is public, so callers can change it between jobs.
        /// </summary>
        public int PrintColorFlag = 150;

        public ESCPrinter(string vPath)
            : base(vPath)
        { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // Printable width in the same millimetre units as PrintItem.Width. GetActualPrintItem
            // and CutNoPrintArea compare against it and clip to it.
            MaxPrintWidth = 60;
            PrintCmdMode = PrintCmdMode.Custom;

            DefaultBlackLabelMarginTop = 1.5;
        }

        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            base.OnPrintTaskBegin(printTask);
        }

        #region 获取缓冲内存
        public int GetMaxBufferSize()
        {
            if (_maxBufferSize != null)
                return _maxBufferSize.Value;
            else
            {
                // The reply is expected as two bytes, low byte first. For example, {0x20, 0x03}
                // gives 32 + 3*256 = 800.
                var data = UsbDevice.WriteAndRead(ESCCommandBytes.GetBufferSize, 2000);
                if (data == null || data.Length != 2)
                {
                    // A missing or wrongly sized reply falls back to a fixed size. The fallback is
                    // cached as well, so the device is not asked again.
                    _maxBufferSize = 5612;
                }
                else
                {
                    _maxBufferSize = data[0] + data[1] * 256;
                }
                return _maxBufferSize.Value;
            }
        }
        #endregion

        public override PrinterError? GetLastError()
        {
            return LastError;
        }

        /// <summary>
        /// Builds a new item sized for this printer. For 90 and 270 degree rotation, width and
        /// height are swapped. Millimetre sizes and offsets then become pixels through
        /// PixelCountPerMM, and CutNoPrintArea crops the image. Only fields of the result are
        /// assigned.
        /// </summary>
        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            var result = new PrintItem();
            TransformImage image = new TransformImage(printItem.Image);

            result.Density = printItem.Density;
            result.Speed = printItem.Speed;
            result.PagerGapType = printItem.PagerGapType;
            result.Width = printItem.Width;
            result.OffsetX = printItem.OffsetX;
            result.OffsetY = printItem.OffsetY;
            result.Height = printItem.Height;
            if (printItem.Direction == PrintDirection.Rotate270)
            {
                image.Direction = ImageDirection.Rotate270;
                result.Width = printItem.Height;
                result.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate90)
            {
                image.Direction = ImageDirection.Rotate90;
                result.Width = printItem.Height;
                result.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate180)
            {
                // Rotate180 maps to a flip of the image, so the label keeps its width and height.
                image.Direction = ImageDirection.Flip;
                //不需要切换宽高
            }

            int realX = 0;
            int realWidth = (int)Math.Ceiling(result.Width * PixelCountPerMM);
            int realHeight = (int)Math.Ceiling(result.Height * PixelCountPerMM);
            // True when the label plus its left offset is wider than MaxPrintWidth. Such labels
            // always take the left layout, whatever PrintPosition says.
            var defWidth = (result.Width + result.OffsetX) > MaxPrintWidth;

            var tempOffsetX = (int)(realX + result.OffsetX * PixelCountPerMM);
            var tempOffsetY = (int)Math.Ceiling(result.OffsetY * PixelCountPerMM);

            // In the left layout the crop box starts at the offset and extends by the label size,
            // so the image width includes the offset. For example, at 8 px/mm, a Width of 40 and
            // an OffsetX of 5 give OffsetX 40 px and width 40 + 320 = 360 px.
            if (PrintPosition == PrintPosition.Left
                || defWidth)
            {
                image.OffsetX = tempOffsetX;
                image.OffsetY = tempOffsetY;

                image.Width = tempOffsetX + realWidth;
                image.Height = tempOffsetY + realHeight;
                result.Image = CutNoPrintArea(image, printItem.PagerGapType);
            }
            else //右边
            {
                // The right layout is reached only when Width + OffsetX <= MaxPrintWidth. Any
                // overhang of Width - OffsetX beyond the head becomes a negative X offset. For
                // example, Width 58, OffsetX -5 and MaxPrintWidth 60 give 58 + 5 - 60 = 3 mm,
                // which is -24 px at 8 px/mm.
                var width = Math.Ceiling((result.Width - result.OffsetX) * PixelCountPerMM);
                var height = Math.Ceiling((result.Height + result.OffsetY) * PixelCountPerMM);

                var realOffsetX = result.Width - result.OffsetX - MaxPrintWidth;
                if (realOffsetX <= 0)
                    realOffsetX = 0;

                realOffsetX = -realOffsetX * PixelCountPerMM;

                image.Width = (int)width;
                image.Height = (int)height;
                image.OffsetX = (int)realOffsetX;
                image.OffsetY = tempOffsetY;

                result.Image = CutNoPrintArea(image, printItem.PagerGapType);
            }

            return result;
        }

        protected override TransformImage CutNoPrintArea(TransformImage image, PaperGapType paperGapType)
        {
            // The base cropping runs first. The width is then clamped to the head width in pixels,
            // so no row exceeds MaxPrintWidth.
            var result = base.CutNoPrintArea(image, paperGapType);
            var printWidth = MaxPrintWidth * PixelCountPerMM;
            if (result.Width > printWidth)
            {
                result.Width = (int)printWidth;
            }
            return result;
        }

        #region 设置各种……
        public override void SetPaperType(PaperGapType paperType)
        {

            byte[] data = null;
            switch (paperType)
            {
                // Unset and any other value send nothing, which leaves the printer's current paper
                // setting as it is.
                case PaperGapType.None:
                    data = ESCCommandBytes.SetPaperType_Continuous;
                    break;
                case PaperGapType.Hole:
                    data = ESCCommandBytes.SetPaperType_Hole;
                    break;
                case PaperGapType.Gap:
                    data = ESCCommandBytes.SetPaperType_Gap;
                    break;
                case PaperGapType.Black:
                    data = ESCCommandBytes.SetPaperType_Black;
                    break;
                case PaperGapType.Unset:
                default:
                    break;
            }
            if (data != null)
                UsbDevice.WriteAndRead(data, 100);
        }
        public override void SetPrintDensity(int density)
        {
            // The last byte of the command template carries the parameter. The level is lowered by
            // one before sending, so level 1 goes out as 0.
            var data = ESCCommandBytes.SetPrintDensity;
            //此类打印机的精度是从0->7 相应的加1
            data[data.Length - 1] = (byte)(density - 1);
            UsbDevice.WriteAndRead(data, 100);
        }
        public override void SetPrintSpeed(int speed)
        {
            var data = ESCCommandBytes.SetPrintSpeed;
            // Same scheme as density: the last byte holds the speed minus one.
            data[data.Length - 1] = (byte)(speed - 1);
            UsbDevice.WriteAndRead(data, 100);
        }
        #endregion

        /// <summary>
        /// Packs the bitmap into one byte stream. The stream holds the label-parameter header
        /// (height, bytes per row, page counts), then a four-byte payload length, then every row as
        /// a PrintLine command, then the gap-feed and initialize commands.
        /// </summary>
        public override byte[] GetPrintData(PrintItem printItem)
        {
            var bmp = GetActualPrintBitmap(printItem);

            double xInterval = 8;

            // Bytes per row is the width divided by 8, rounded down, so any last width % 8 pixels
            // are not sent. For example, a 485 px wide bitmap gives 60 bytes.
            int x = (int)Math.Floor(bmp.Width / xInterval);/// xInterval: 水平方向图像分辨率(1dot) --- 图片宽度
            int y = bmp.Height;//垂直方向图像分辨率(1dot) --

            // For gap or black-mark paper, when the bitmap has at least 160 rows, the row count
            // becomes ActualHeight if that is larger than 160.
            if (y >= 20 * xInterval && (printItem.PagerGapType == PaperGapType.Black || printItem.PagerGapType == PaperGapType.Gap))
            {
                var toCutHeight = 20 * xInterval;
                var arcutalHeight = bmp.ActualHeight;
                if (arcutalHeight > toCutHeight)
                    y = arcutalHeight;
            }

            var datas = new List<byte>();

            byte pageTotal = 1, pageBegin = 1;

            int total = TotalPageCount, page = CurrentPageIndex;
            var tempTotal = total;
            var tempPage = page;
            // The page fields are single bytes, so above 255 pages both values are folded modulo
            // 255. For example, with total 600 and page 520: 520 >= 600 - 600 % 255 = 510, so 600
            // % 255 = 90 is sent as the total and 520 % 255 + 1 = 11 as the begin page.
            if (total > 255)//-> total > 255*300mm + 255 ,缩减大于1.2厘米的长度
            {
                if (page < total - total % 255)
                    tempTotal = 255;
                else
                    tempTotal = total % 255;

                tempPage = page % 255;
            }

            pageTotal = (byte)tempTotal;//按照页数计算时，需要的张数
            pageBegin = (byte)(tempPage + 1); //从哪页开始打印

            byte m = 0;
            //整个长度的判断，在以后的处理中，无法做到打印区域以下是间隔数据决定
            //整个长度的判断，在以后的处理中，无法做到打印区域以下是黑洞数据决定
            //打印区域垂直方向上是根据纸长度决定的，应见前剪切到纸长。
            var tempHigh = y;
            // Row count as two bytes, low byte first. For example, 600 rows give 88 and 2, since
            // 88 + 2*256 = 600.
            var left = tempHigh % 256;
            var right = tempHigh / 256;

            // A second low/high byte pair, which is always zero here because a is 0.
            var a = 0;
            var d = a % 256;
            var c = a / 256;

            datas.AddRange(ESCCommandBytes.SetLabelParameters);
            datas.Add((byte)left);
            datas.Add((byte)right);
            datas.Add((byte)d);
            datas.Add((byte)c);
            datas.Add((byte)x);
            datas.Add(m);
            datas.Add(pageTotal);
            datas.Add(pageBegin);

            List<byte> printByteArr = new List<byte>();

            int[] bitArr = new[] { 128, 64, 32, 16, 8, 4, 2, 1 };
            // Each row is the PrintLine command, then the byte count x, then x bytes. Within each
            // byte the leftmost of its eight pixels sets the high bit, 128.
            for (int i = 0; i < y; i++)
            {
                printByteArr.AddRange(ESCCommandBytes.PrintLine);
                printByteArr.Add((byte)x);

                for (int m1 = 0, j = 0; j < x; j++)
                {
                    int value = 0;
                    for (int k = 0; k < 8 && m1 < bmp.Width; k++)
                    {
                        var color = bmp.GetColor(m1, i);
                        if (IsBlack(color))
                        {
                            int valueTemp = bitArr[k];
                            value += valueTemp;
                        }
                        m1++;
                    }

                    printByteArr.Add((byte)value);
                }
            }
            //终于垃圾回收，哎，仿佛真正相信了垃圾回收会释放内存。
            //海量的数据在垃圾回收期很难得及时释放掉，现在只能再次释放一遍，来确定是否已经释放的大部分内存。
            //本质上垃圾回收是释放过大量的内存，但是还是有许多内存无法得到 及时的释放，将垃圾回收 放到另一个线程。
            System.Threading.Thread tGC = new System.Threading.Thread(() =>
            {
                try
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            });
            // The forced collections run on a background thread. Building the return value does
            // not wait for them, and the thread does not keep the process alive.
            tGC.IsBackground = true;
            tGC.Start();

            // The payload length is sent as four bytes, lowest first. For example, 70000 bytes
            // give g 112, k1 17, e1 1 and d2 0, since 112 + 17*256 + 65536 = 70000.
            int dataTotal = printByteArr.Count;

            var d2 = dataTotal / 16777216;

            int e1 = (dataTotal - d2 * 16777216) / 65536;

            int k1 = (dataTotal - d2 * 16777216 - e1 * 65536) / 256;

            int g = (dataTotal) % 256;

            datas.Add((byte)g);
            datas.Add((byte)k1);
            datas.Add((byte)e1);
            datas.Add((byte)d2);
            datas.AddRange(printByteArr);
            // Trailer: feed to the next gap, then reinitialize the printer.
            datas.AddRange(ESCCommandBytes.GoToNextGap);
            datas.AddRange(ESCCommandBytes.Initialize);

            return datas.ToArray();
        }

        /// <summary>
        /// Scales each channel by 255/A and reports black if any scaled channel is below
        /// PrintColorFlag. For example, A 128 and R 70 give 70 * 1.99 ≈ 139 &lt; 150, so the pixel
        /// is black. Fully transparent pixels are never black.
        /// </summary>
        private bool IsBlack(Color color)
        {
            if (color.A > 0)
            {
                var temp = 255.0 / color.A;
                return ((color.R * temp) < PrintColorFlag)
                    || ((color.G * temp) < PrintColorFlag)
                    || ((color.B * temp) < PrintColorFlag);
            }
            else
                return false;
        }

        /// <summary>
        /// The first package is sent without a state check, and each later one waits for
        /// WaitForPrinterReady. The first send error, or a printer that is not ready, stops the
        /// loop. It returns that error, or LastError, or Offlined when LastError is empty. The
        /// remaining packages are not sent.
        /// </summary>
        protected override PrinterError Send(List<byte[]> packages)
        {
            var isFirst = true;
            foreach (var cmd in packages)
            {
                if (isFirst || WaitForPrinterReady())
                {
                    isFirst = false;

                    var result = Send(cmd);
                    if (result != PrinterError.NoError)
                    {
                        return result;
                    }
                }
                else
                {
                    if (LastError.HasValue)
                        return LastError.Value;
                    return PrinterError.Offlined;
                }
            }
            return PrinterError.NoError;
        }

        /// <summary>
        /// Number of extra state polls per cycle in WaitForPrinterReady. Subclasses may override
        /// it.
        /// </summary>
        protected virtual int GetMaxTryGetStateCount()
        {
            return 5;
        }

        /// <summary>
        /// Polls the state byte. Bit 4 set means an error: OnError fills LastError and the method
        /// returns false. Bit 5 set means busy: it sleeps 10 ms and polls again. Otherwise it
        /// returns true. total grows by 10 per cycle, whatever time the reads take, so the 60000
        /// default allows 6000 busy cycles.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            int total = 0;
            while (total < timeOut)
            {
                if (State == PrinterState.Offline) //检测是否上线
                {
                    return false;
                }
                total += 10;
                UsbDevice.ClearReadChannel();
                var data = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                var temp = 0;
                var t = GetMaxTryGetStateCount();
                // A missing reply, or one longer than one byte, is retried up to
                // GetMaxTryGetStateCount times, 100 ms apart. Stale input is cleared before each
                // query.
                while ((data == null || data.Length > 1) && temp < t)
                {
                    System.Threading.Thread.Sleep(100);
                    UsbDevice.ClearReadChannel();
                    data = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                    temp++;
                }
                if (data != null && data.Length >= 1)
                {
                    byte[] bytes = new byte[] { data[0] };
                    // BitArray numbers bits from the least significant, so bit 4 is value 0x10 and
                    // bit 5 is 0x20.
                    System.Collections.BitArray bits = new System.Collections.BitArray(bytes);
                    if (bits[4])
                    {
                        OnError();
                        return false;
                    }

                    if (bits[5])
                    {
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }
                    return true;
                }
                else
                {
                    // No usable reply after the retries counts as offline.
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }
            LastError = PrinterError.Offlined;
            return false;
        }

        /// <summary>
        /// Copies up to three bytes of the error reply. The first set bit, counted from bit 2
        /// across those bytes, becomes the PrinterError with that number. For example, the reply
        /// {0x00, 0x02} sets bit 9 and gives (PrinterError)9. Five failed retries 300 ms apart, or
        /// no set bit from bit 2 on, give Offlined.
        /// </summary>
        protected virtual void OnError()
        {
            UsbDevice.ClearReadChannel();
            var data = UsbDevice.WriteAndRead(ESCCommandBytes.GetError, 2000);

            var temp = 0;
            var t = 5;
            while (data == null && temp < t)
            {
                System.Threading.Thread.Sleep(300);
                UsbDevice.ClearReadChannel();
                data = UsbDevice.WriteAndRead(ESCCommandBytes.GetError, 2000);
                temp++;
            }

            if (data != null && data.Length >= 1)
            {
                var len = 3;
                if (data.Length < len)
                    len = data.Length;
                byte[] bytes = new byte[len];
                for (int i = 0; i < len; i++)
                {
                    bytes[i] = data[i];
                }

                System.Collections.BitArray bits = new System.Collections.BitArray(bytes);
                for (int i = 2; i < bits.Length; i++)
                {
                    if (bits[i])
                    {
                        LastError = (PrinterError)i;
                        return;
                    }
                }
            }

            LastError = PrinterError.Offlined;
        }
    }
}
