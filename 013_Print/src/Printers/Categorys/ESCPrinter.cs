/*
 * Drives an ESC-style USB label printer. GetActualPrintItem turns a PrintItem into a rotated,
 * offset and width-clipped TransformImage. GetPrintData packs the image it gets from the inherited
 * GetActualPrintBitmap into one monochrome byte stream, framed by a label-parameter header with
 * page counters and a four-byte body length. Send pushes packages in order and calls
 * WaitForPrinterReady between them; that method polls a one-byte status and calls OnError to read
 * an error bitmap into LastError when paper is out. The paper type, density and speed setters each
 * send one command with a 500 ms timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Avalonia.Media;
using System.Threading;
using norlenex.Util;
using IImage = norlenex.Util.IImage;

namespace norlenex.Print
{
    public class ESCPrinter : USBPrinter
    {
        /// <summary>
        /// Caches the result of GetMaxBufferSize. It is null until the first query, and after that
        /// the device is not asked again.
        /// </summary>
        protected int? _maxBufferSize;

        //新的argb版本标志位
        public int PrintColorFlag = 150;

        public ESCPrinter(string vid, string pid) : base(vid, pid)
        {
        }

        /// <summary>
        /// Runs the base defaults first so the values set here override them: a 60 mm print width
        /// (it is multiplied by PixelCountPerMM later), ReadTimeSpan 100, custom command mode and a
        /// 1.5 black-label top margin.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            MaxPrintWidth = 60;
            ReadTimeSpan = 100;
            PrintCmdMode = PrintCmdMode.Custom;
            DefaultBlackLabelMarginTop = 1.5;
        }

        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            base.OnPrintTaskBegin(printTask);
        }

        /// <summary>
        /// Asks the device once, with a 2000 ms timeout. A two-byte reply is read little-endian, so
        /// {0x00, 0x10} gives 0 + 16*256 = 4096. Any other reply, including null, falls back to
        /// 5612. Either result is cached, so a failed query is not retried.
        /// </summary>
        public int GetMaxBufferSize()
        {
            if (_maxBufferSize != null)
            {
                return _maxBufferSize.Value;
            }
            var res = UsbDevice.WriteAndRead(ESCCommandBytes.GetBufferSize, 2000);
            if (res != null && res.Length == 2)
            {
                _maxBufferSize = res[0] + res[1] * 256;
            }
            else
            {
                _maxBufferSize = 5612;
            }
            return _maxBufferSize.Value;
        }

        public override PrinterError? GetLastError()
        {
            return LastError;
        }

        /// <summary>
        /// Builds a new PrintItem and leaves the source item unchanged. The source image is wrapped
        /// in a TransformImage whose rotation, offsets and canvas size are set in printer pixels.
        /// For 90 and 270 degree rotations, width and height are swapped first, so all later size
        /// and offset math uses the rotated dimensions.
        /// </summary>
        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            PrintItem tempPrintItem = new PrintItem();
            TransformImage image = new TransformImage(printItem.Image);

            //属性直接赋值
            tempPrintItem.Density = printItem.Density;
            tempPrintItem.Speed = printItem.Speed;
            tempPrintItem.PagerGapType = printItem.PagerGapType;
            tempPrintItem.Width = printItem.Width;
            tempPrintItem.OffsetX = printItem.OffsetX;
            tempPrintItem.OffsetY = printItem.OffsetY;
            tempPrintItem.Height = printItem.Height;

            if (printItem.Direction == PrintDirection.Rotate270)
            {
                image.Direction = ImageDirection.Rotate270;
                tempPrintItem.Width = printItem.Height;
                tempPrintItem.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate90)
            {
                image.Direction = ImageDirection.Rotate90;
                tempPrintItem.Width = printItem.Height;
                tempPrintItem.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate180)
            {
                image.Direction = ImageDirection.Rotate180;
            }

            //计算打印的格式
            var xOrigin = 0;
            // Converts millimetres to pixels, rounding up. For example, a 40 mm label at 8 px/mm
            // becomes 320 px.
            var labelWidth = (int)Math.Ceiling(tempPrintItem.Width * PixelCountPerMM);
            var labelHeight = (int)Math.Ceiling(tempPrintItem.Height * PixelCountPerMM);

            //右起打印模式
            var isRightPrint = (tempPrintItem.Width + tempPrintItem.OffsetX) > MaxPrintWidth;

            //旋转偏移
            int offsetDirectionX = (int)(xOrigin + tempPrintItem.OffsetX * PixelCountPerMM);
            // The X offset is truncated toward zero, while the Y offset is rounded up.
            int offsetDirectionY = (int)Math.Ceiling(tempPrintItem.OffsetY * PixelCountPerMM);

            //左起页面打印偏移

            if (PrintPosition == PrintPosition.Left || isRightPrint)
            {
                // In this layout the canvas grows by the offsets, so the content is drawn
                // offsetDirectionX px right and offsetDirectionY px down.
                image.OffsetX = offsetDirectionX;
                image.OffsetY = offsetDirectionY;
                image.Width = offsetDirectionX + labelWidth;
                image.Height = offsetDirectionY + labelHeight;
                tempPrintItem.Image = CutNoPrintArea(image, printItem.PagerGapType, tempPrintItem.Width);
            }
            else
            {
                //右起打印模式,强制为左起，这时候用左起会导致方向不对，必须手动补齐位置
                var imageWidth =  Math.Ceiling((tempPrintItem.Width - tempPrintItem.OffsetX) * PixelCountPerMM);
                // Here the width shrinks by the X offset and the height grows by the Y offset,
                // both rounded up in pixels.
                var imageHeight = Math.Ceiling((tempPrintItem.Height + tempPrintItem.OffsetY) * PixelCountPerMM);

                // This is how far, in mm, the content overruns the print width. A positive value
                // is negated and turned into pixels to shift the image left. For example, width 62
                // with OffsetX -5 gives 67 - 60 = 7 mm, which at 8 px/mm is -56 px. When the
                // content fits, the value is clamped to 0 and there is no shift.
                var dOffsetX = (tempPrintItem.Width - tempPrintItem.OffsetX) - MaxPrintWidth; //内容宽度小于打印宽度时，要平移的位置处理
                if (dOffsetX <= 0)
                {
                    dOffsetX = 0;
                }
                dOffsetX = -(dOffsetX * PixelCountPerMM);
                image.Width = (int)imageWidth;
                image.Height = (int)imageHeight;
                image.OffsetX = (int)dOffsetX;
                image.OffsetY = offsetDirectionY;
                tempPrintItem.Image = CutNoPrintArea(image, printItem.PagerGapType, tempPrintItem.Width);
            }

            return tempPrintItem;
        }

        /// <summary>
        /// Applies the base trimming, then clamps the width to MaxPrintWidth in pixels (60 mm × 8
        /// px/mm = 480 px), so no row is wider than the head.
        /// </summary>
        protected override TransformImage CutNoPrintArea(TransformImage image, PaperGapType paperGapType, double actualWidth)
        {
            var ret = base.CutNoPrintArea(image, paperGapType, actualWidth);

            var maxWidth = MaxPrintWidth * PixelCountPerMM;
            if (ret.Width > maxWidth)
            {
                ret.Width = (int)maxWidth;
            }

            return ret;
        }

        /// <summary>
        /// Maps the gap type to its command. Unset, and any value not listed, sends nothing.
        /// </summary>
        public override void SetPaperType(PaperGapType paperType)
        {
            byte[] cmd = null;
            switch (paperType)
            {
                case PaperGapType.None:
                    cmd = ESCCommandBytes.SetPaperType_Continuous;
                    break;
                case PaperGapType.Hole:
                    cmd = ESCCommandBytes.SetPaperType_Hole;
                    break;
                case PaperGapType.Gap:
                    cmd = ESCCommandBytes.SetPaperType_Gap;
                    break;
                case PaperGapType.Black:
                    cmd = ESCCommandBytes.SetPaperType_Black;
                    break;
                case PaperGapType.Unset:
                    break;
            }
            if (cmd != null)
            {
                UsbDevice.WriteAndRead(cmd, 500);
            }
        }

        /// <summary>
        /// Writes density - 1 into the last byte of the command before sending, so level 1 goes out
        /// as 0. The byte cast wraps, so 0 becomes 255.
        /// </summary>
        public override void SetPrintDensity(int density)
        {
            var cmd = ESCCommandBytes.SetPrintDensity;
            cmd[cmd.Length - 1] = (byte)(density - 1);
            UsbDevice.WriteAndRead(cmd, 500);
        }

        /// <summary>
        /// Uses the same encoding as density: speed - 1 goes into the last command byte.
        /// </summary>
        public override void SetPrintSpeed(int speed)
        {
            var cmd = ESCCommandBytes.SetPrintSpeed;
            cmd[cmd.Length - 1] = (byte)(speed - 1);
            UsbDevice.WriteAndRead(cmd, 500);
        }

        #region System.Drawing.Bitmap

        /// <summary>
        /// 获取打印数据
        /// </summary>
        /// <returns></returns>
        public override byte[] GetPrintData(PrintItem printItem)
        {
            TransformImage image = (TransformImage)GetActualPrintBitmap(printItem);

            double byteWidth = 8; // 一个多少个像素点代表一个byte
            // Bytes per row, rounded down, so pixels past the last full group of 8 are dropped.
            // For example, width 483 gives 60 bytes.
            int x = (int)Math.Floor(image.Width / byteWidth);
            int y = image.Height;
            // Applies only to gap or black-mark paper whose image is at least 160 rows tall.
            // There, y becomes image.ActualHeight when that exceeds 160, so it can differ from
            // image.Height in either direction.
            if(y >= 20 * byteWidth && (printItem.PagerGapType == PaperGapType.Black || printItem.PagerGapType == PaperGapType.Gap))
            {
                var minHeight = 20 * byteWidth;
                var tempHeight = image.ActualHeight;
                if (tempHeight > minHeight)
                    y = tempHeight;
            }

            List<byte> data_byteList = new List<byte>();
            byte totalPagers = 0x01;
            byte currentpager = 0x01;

            int page_total = TotalPageCount;
            int page_index = CurrentPageIndex;

            // Page counters are single bytes, so long jobs count in blocks of 255. For example,
            // with 600 pages, 600 % 255 = 90 and the last block starts at 510. Index 520 then
            // sends total 90 and current 520 % 255 + 1 = 11, while index 100 sends total 255 and
            // current 101.
            if (page_total > 255)
            {
                if (page_index < page_total - (page_total % 255))
                {
                    page_total = 255;
                }
                else
                {
                    page_total = page_total % 255;
                }
                page_index = (page_index % 255);
            }

            totalPagers = (byte)page_total;
            currentpager = (byte)(page_index + 1);

            byte defaultOffset = 0x00;

            int heigth = y;
            // Splits the row count into two bytes. For example, 600 rows becomes low 88 and high
            // 2.
            int height_high = heigth / 256;
            int height_low = heigth % 256;

            // The margin is fixed at 0, so both of its bytes are zero.
            int label_margin = 0;
            int label_margin_low = label_margin % 256;
            int label_margin_high = label_margin / 256;

            //setup cmd
            data_byteList.AddRange(ESCCommandBytes.SetLabelParameters);
            // After SetLabelParameters the header runs: height low/high, margin low/high, bytes
            // per row, offset 0, total pages, current page. Bytes per row is a single byte, so x
            // above 255 is truncated.
            data_byteList.Add((byte)height_low);
            data_byteList.Add((byte)height_high);
            data_byteList.Add((byte)label_margin_low);
            data_byteList.Add((byte)label_margin_high);
            data_byteList.Add((byte)x);
            data_byteList.Add(defaultOffset);
            data_byteList.Add(totalPagers);
            data_byteList.Add(currentpager);

            List<byte> printData = new List<byte>();

            int[] valueArr = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };

            // Each image row becomes PrintLine, then the byte count, then x data bytes. Within
            // each byte the leftmost pixel is the most significant bit, via valueArr.
            for (int j = 0; j < y; j++)// j 代表 y 坐标
            {
                printData.AddRange(ESCCommandBytes.PrintLine);
                printData.Add((byte)x);
                int count = 0;
                int nIndex = 0;
                for (int k = 0; k < x; k++)//k 代表 x 坐标
                {
                    int lineData = 0;
                    for (int j2 = 0; j2 < 8 && nIndex < image.Width; j2++)//j2 代表像素坐标, 8像素一个 byte
                    {
                        Color pixl = image.GetColor(nIndex, j);//argb
                        if (IsBlack(pixl))
                        {
                            int num4 = valueArr[j2];
                            lineData += num4;
                        }
                        count += 3;
                        nIndex++;
                    }
                    printData.Add((byte)lineData);
                }
            }

            //use a new threed to release the memory
            Thread thread = new Thread(() => {
                try
                {
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    System.GC.Collect();
                }catch(Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
            // Runs as a background thread, so the forced collections do not keep the process alive
            // and run while this method carries on building the stream.
            thread.IsBackground = true;
            thread.Start();

            // Writes the body length as four little-endian bytes. For example, 70000 bytes gives
            // base 112, low 17, mid 1, high 0, since 65536 + 17*256 + 112 = 70000.
            int ret_hight_high = printData.Count / (256 * 256 * 256);
            int ret_hight_mid = (printData.Count - ret_hight_high * 256 * 256 * 256) / (256 * 256);
            int ret_hight_low = (printData.Count - ret_hight_high * 256 * 256 * 256 - ret_hight_mid * 256 * 256) / (256);
            int ret_hight_base = printData.Count % 256;

            data_byteList.Add((byte)ret_hight_base);
            data_byteList.Add((byte)ret_hight_low);
            data_byteList.Add((byte)ret_hight_mid);
            data_byteList.Add((byte)ret_hight_high);

            // The body is followed by GoToNextGap and then Initialize, which end every stream
            // built here.
            data_byteList.AddRange(printData);
            data_byteList.AddRange(ESCCommandBytes.GoToNextGap);
            data_byteList.AddRange(ESCCommandBytes.Initialize);
            return data_byteList.ToArray();
        }

        /// <summary>
        /// Un-premultiplies each channel by 255/A and reports black if any channel falls below
        /// PrintColorFlag (150 by default). For example, A=128 and R=100 gives about 199, so that
        /// channel is not dark. A fully transparent pixel never prints.
        /// </summary>
        private bool IsBlack(Color color)
        {
            if (color.A > 0)
            {
                var tempColorValue = 255.0 / color.A;
                return ((tempColorValue * color.R < PrintColorFlag || tempColorValue * color.G < PrintColorFlag) || tempColorValue * color.B < PrintColorFlag);
            }
            else
                return false;
        }

        /// <summary>
        /// The first package is sent at once. Each later package waits up to 60000 for
        /// WaitForPrinterReady. The method returns the first non-NoError send result. If a wait
        /// fails, it returns LastError, or Offlined when LastError is unset.
        /// </summary>
        protected override PrinterError Send(List<byte[]> packages)
        {
            bool isFirst = true;
            foreach (var package in packages)
            {
                if (isFirst || WaitForPrinterReady(60000))
                {
                    isFirst = false;
                    var ret = Send(package);
                    if (ret != PrinterError.NoError)
                    {
                        return ret;
                    }
                }
                else
                {
                    if (LastError == null)
                    {
                        return PrinterError.Offlined;
                    }
                    else
                    {
                        return LastError.Value;
                    }
                }
            }

            return PrinterError.NoError;
        }

        /// <summary>
        /// Sets how many extra status queries WaitForPrinterReady makes after an unusable reply.
        /// Subclasses can override it.
        /// </summary>
        protected virtual int GetMaxTryGetStateCount()
        {
            return 15;
        }

        /// <summary>
        /// duration grows by 10 per outer pass, not by the time the reads took. So a timeOut of
        /// 60000 allows up to 6000 passes, each of which may block on 2000 ms reads. An Offline
        /// state ends the wait at once with false.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut=60000)
        {
            int duration = 0;
            while (duration < timeOut)
            {
                if (State == PrinterState.Offline)
                {
                    return false;
                }
                duration += 10;
                UsbDevice.ClearReadChannel();
                var ret = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                var tryCount = 0;
                var maxTryCount = GetMaxTryGetStateCount();
                // Re-queries 100 ms apart while the reply is null or longer than one byte, up to
                // GetMaxTryGetStateCount times. A reply still longer than one byte after that is
                // used by its first byte.
                while ((ret == null || ret.Length > 1) && tryCount < maxTryCount)
                {
                    Thread.Sleep(100);
                    UsbDevice.ClearReadChannel();
                    ret = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                    tryCount++;
                }
                if (ret != null && ret.Length >= 1)
                {
                    var tempRet = new byte[] { ret[0] };
                    // BitArray index 0 is the least significant bit. So ba[4] tests 0x10 (out of
                    // paper, which reads the error and fails), and ba[5] tests 0x20 (busy, which
                    // sleeps 10 ms and polls again). For example, 0x00 means ready.
                    BitArray ba = new BitArray(tempRet);
                    if (ba[4])
                    {
                        //缺纸
                        OnError();
                        return false;
                    }
                    else if (ba[5])
                    {
                        //正在打印，等待
                        Thread.Sleep(10);
                        continue;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // No reply after all retries is treated as the printer being offline.
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }
            LastError = PrinterError.Offlined;
            return false;
        }

        /// <summary>
        /// Sends the error query and retries up to 15 more times while the reply is null. Up to the
        /// first three bytes are turned into bits, and the lowest set bit from index 2 upward is
        /// cast to PrinterError. For example, 0x04 in the first byte sets bit 2, which gives
        /// PrinterError value 2. If no bit is set or there is no reply, the result is Offlined.
        /// </summary>
        protected virtual void OnError()
        {
            UsbDevice.ClearReadChannel();
            var ret = UsbDevice.WriteAndRead(ESCCommandBytes.GetError, 2000);
            var tryCount = 0;
            var maxTryCount = 15;
            while (ret == null && tryCount < maxTryCount)
            {
                UsbDevice.ClearReadChannel();
                ret = UsbDevice.WriteAndRead(ESCCommandBytes.GetError, 2000);
                if (ret != null)
                {
                    break;
                }
                tryCount++;
            }
            if (ret != null && ret.Length >= 1)
            {
                var count = 3;
                if (ret.Length < count)
                {
                    count = ret.Length;
                }
                var tempRet = new byte[count];
                System.Array.Copy(ret, tempRet, count);
                BitArray ba = new BitArray(tempRet);
                for (int i = 2; i < ba.Count; i++)
                {
                    if (ba[i])
                    {
                        LastError = (PrinterError)i;
                        return;
                    }
                }
            }
            LastError = PrinterError.Offlined;
        }
        #endregion

    }
}
