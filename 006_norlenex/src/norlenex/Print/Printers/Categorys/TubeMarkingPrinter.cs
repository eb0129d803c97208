/*
 * Drives a USB tube-marking and label printer through a byte command protocol. It pushes density,
 * half-cut, material and mirror settings to the device, turns each print item into a rotated,
 * padded 1-bit raster, and sends the copies from a background thread. There are two raster
 * formats. In the row-by-row format each row is its own command and half cuts sit in the stream;
 * it is chosen when the hardware version compares lower than VersionMaxForSendLineCommand. The
 * other format wraps all rows in one header carrying page counters and a byte count. Half cuts are
 * held in the task's HalfCutPositions queue as absolute row numbers and checked against
 * PrintRowIndex as rows go out, and OnPrintTaskEnd feeds rows until every pending position is
 * reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Avalonia.Media;
using norlenex.Print.Series;
using norlenex.Print.TubeMarking;
using norlenex.Util;
using IImage = norlenex.Util.IImage;

namespace norlenex.Print.Printers.Categorys
{
    public class TubeMarkingPrinter:USBPrinter
    {
        /// <summary>
        /// Cached result of the hardware version check. Once it is true nothing resets it, so the
        /// row-by-row format stays in use for the life of this printer object.
        /// </summary>
        private bool needSendPrintLine = false;
        /// <summary>
        /// Distance in mm from the print line to the knife. GetCutRelativePosition replaces it at
        /// each task start, and it is turned into rows with PixelCountPerMM, e.g. 38 mm at 300 dpi
        /// gives ceil(38 × 11.81) = 449 rows.
        /// </summary>
        protected  double _actualCutPosition = 38; //8+14+16 实际半切刀位置,外部可以更改
        /// <summary>
        /// Brightness threshold used by IsBlack: a pixel prints when any un-premultiplied channel
        /// is below this value (0xBC = 188).
        /// </summary>
        public int PrintColorFlag = 0xBC;
        public TubeMarkingPrinter(string vid, string pid) : base(vid, pid)
        {
        }

        /// <summary>
        /// Sizes are in millimetres. Density runs 1 to 5 and is sent minus one by SetPrintDensity.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
             base.InitializeDefaultProperty();
            PrintCmdMode = PrintCmdMode.Custom;
            SeriesType= PrinterSeriesType.TubeMarkingSeries;
            MaxDensity = 5;
            MinDensity = 1;
            DefaultDensity = 3;
            PaperTypes = new List <PaperGapType>{PaperGapType.None};
            MaxPrintWidth = 300;
            MinPrintWidth = 5;
            MaxLabelWidth = 300;
            MinLabelWidth = 5;
            MaxPrintHeight = 12;
            MaxLabelHeight = 12;
            MinLabelHeight = 5;
            DefaultLabelWidth = 30;
            DefaultLabelHeight = 7;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            OffsetX = 0;
            OffsetY = 0;
            DefaultMargin = 3;
            DPI = 300;
            // This goes to the base setter, but the overridden getter ignores the stored value and
            // recomputes it from DPI and the current task's material.
            PixelCountPerMM = DPI / 25.4;
            MaxHalfCutDepth = 10;
            MinHalfCutDepth = 0;
            DefaultHalfCutDepth = 3;
            // A null Version makes the first NeedSendPrintLineAboutData call query the hardware
            // version.
            Version = null;
        }

        /// <summary>
        /// Reinterprets the base task as a TubeMarkingPrintTask. The explicit cast throws if the
        /// base holds another task type and yields null when no task is set.
        /// </summary>
        public new TubeMarkingPrintTask? CurrentPrintTask { get => (TubeMarkingPrintTask?)base.CurrentPrintTask; set => base.CurrentPrintTask = value; }

        /// <summary>
        /// Sends every per-item setting to the device before any image data, then resets the row
        /// counter and the half-cut queue that GetPrintData reads and updates.
        /// </summary>
        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            SetPrintDensity(printTask.PrintItem.Density);
            SetHalfCutMode(printTask.PrintItem.HalfCutMode);
            SetHalfCutDepth(printTask.PrintItem.HalfCutDepth);
            SetMatarial(printTask.PrintItem.Material);
            SetMirrorPrint(printTask.PrintItem.IsMirrorPrint);
            // PrintRowIndex counts the rows sent in this task and is the reference for every
            // queued half-cut position.
            CurrentPrintTask!.PrintRowIndex = 0;
            GetCutRelative(printTask);
        }


        protected virtual void GetCutRelative(PrintTask printTask)
        {
            // A fresh queue keeps positions left over from an earlier task from firing cuts in
            // this one.
            CurrentPrintTask!.HalfCutPositions =new Queue<int>();
            _actualCutPosition = GetCutRelativePosition(printTask.PrintItem.Material);
            var need = NeedSendPrintLineAboutData();
            // Only the row-by-row format can place a cut mid-stream. The first cut is queued one
            // knife distance after row 0, e.g. row 449 at 300 dpi with the 38 mm default.
            if (printTask.PrintItem.HalfCutMode == HalfCutMode.HalfCut&& need)
            {
                CurrentPrintTask!.HalfCutPositions.Enqueue((int)Math.Ceiling(_actualCutPosition*PixelCountPerMM));
            }
        }

        public override PrinterError? GetLastError()
        {
            return LastError;
        }
        /// <summary>
        /// Hole and Unset map to no command, so nothing is written for them.
        /// </summary>
        public override void SetPaperType(PaperGapType paperType)
        {
            byte[]? cmd = null;
            switch (paperType)
            {
                case PaperGapType.None:
                    {
                        cmd = CustomCommandBytes.SetPaperType_Continuous;
                        break;
                    }
                case PaperGapType.Gap:
                    {
                        cmd = CustomCommandBytes.SetPaperType_Gap;
                        break;
                    }
                case PaperGapType.Black:
                    {
                        cmd = CustomCommandBytes.SetPaperType_Black;
                        break;
                    }
                case PaperGapType.Hole:
                    {
                        break;
                    }
                case PaperGapType.Unset:
                    {
                        break;
                    }
            }

            if (cmd!=null)
            {
                UsbDevice.Write(cmd, 10000);
            }
        }

        public override void SetPrintDensity(int density)
        {
            var bytes = CustomCommandBytes.SetPrintDensity;
            // The last byte of the command carries density minus one, so densities 1 to 5 are sent
            // as 0 to 4.
            bytes[bytes.Length - 1] = (byte)(density-1);
            UsbDevice.Write(bytes, 10000);
        }

        public override void SetPrintSpeed(int speed)
        {
            var bytes = CustomCommandBytes.SetPrintSpeed;
            // Same encoding as density: speed minus one goes into the last byte.
            bytes[bytes.Length - 1] = (byte)(speed-1);
            UsbDevice.Write(bytes, 10000);
        }

        public override byte[] GetPrintData(PrintItem printItem)
        {
            var actualPrintItem =   GetActualPrintItem(printItem);
            IImage image = actualPrintItem.Image;
            // Rows are packed eight pixels per byte with the leftmost pixel in the high bit, e.g.
            // a 20-pixel row takes ceil(20/8) = 3 bytes.
            int perRowCount = (int)Math.Ceiling(image.Width / 8.0);//每行像素点字节数
            int imageHeight = image.Height;
            // Firmware that takes per-row commands gets separator lines and in-stream half cuts.
            // Other firmware gets the single-block format in the else branch.
            if (NeedSendPrintLineAboutData())
            {
                List<byte> bytes = new List<byte>();
                int[] valueArr = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };
                // The leading separator line is added only for the first item of a task. Every
                // item adds one after its rows, so consecutive items are divided by exactly one
                // line.
                if (printItem.IsAtTheStart)
                {
                    InsertLine(printItem,actualPrintItem,bytes,valueArr);
                }
                //开始计算图片数据，并装入命令列表
                for (int y = 0; y < image.Height; y++)
                {
                    // Each row is a PrintLine command, a one-byte count, then the packed bytes.
                    // The count being one byte limits a row to 255 bytes (2040 pixels).
                    bytes.AddRange(CustomCommandBytes.PrintLine);
                    
                    bytes.Add((byte)perRowCount);

                    int grayIndex = 0;
                    int xIndex = 0;
                    for (int i = 0; i < perRowCount; i++)
                    {//循环每一行，8位为一个字节 从左到右，从上到下

                        int sumValue = 0;
                        // The loop stops at the image edge, so unused trailing bits of the last
                        // byte stay zero and do not print.
                        for (int xj = 0; xj < 8 && xIndex < image.Width; xIndex++, xj++)
                        {
                            Color pxiel = image.GetColor(xIndex, y);
                            if (IsBlack(pxiel))
                            {
                                int value = valueArr[xj];
                                sumValue += value;
                            }
                            grayIndex += 3;
                        }
                        bytes.Add((byte)sumValue);
                    }
                    CurrentPrintTask!.PrintRowIndex++;
                    // A cut is emitted once the row counter reaches the head of the queue. Using
                    // >= rather than == means a position is not missed, and only one position is
                    // consumed per row.
                    if(printItem.HalfCutMode == HalfCutMode.HalfCut && IsHalfCutPosition())
                    {
                        bytes.AddRange(CustomCommandBytes.HalfCut);
                        CurrentPrintTask!.HalfCutPositions.Dequeue();
                    }
                }

                // After the last row, the next cut is queued one knife distance beyond where this
                // item ended, e.g. an item ending at row 600 with a 449-row distance queues row
                // 1049.
                if(printItem.HalfCutMode == HalfCutMode.HalfCut)//每到最后一行需要切刀，计算下一次需要切到哪一行
                {
                    CurrentPrintTask!.HalfCutPositions.Enqueue(CurrentPrintTask!.PrintRowIndex +  (int)Math.Ceiling(_actualCutPosition * PixelCountPerMM));
                }

                // Trailing separator line, which only SolidLine and DashLine modes actually draw.
                InsertLine(printItem,actualPrintItem,bytes,valueArr);
                GC.Collect();//强制 CLR 立即为所有代释放内存
                GC.WaitForPendingFinalizers();//挂起当前线程直到由终结器线程处理终结器队列
                GC.Collect();//强制 CLR 立即为所有代释放内存，包括所有不可达对象
                return bytes.ToArray();
            }else
            {
                // Single-block format: a SetLabelParameters header, a 4-byte little-endian length,
                // then all the row commands.
                List<byte> bytes = new List<byte>();
                byte number = 1;
                byte form = 1;
                int totalCount = TotalPageCount;
                int currentCount = CurrentPageIndex;

                int totalPageCount = totalCount;
                int currentPageCount = currentCount;
                // Page counters are single bytes, so counts above 255 are split into blocks of
                // 255. With 600 pages, pages before 510 report a total of 255 and pages 510 to 599
                // report 90. The index wraps modulo 255, so zero-based page 520 is sent as 11.
                if (totalCount > 255)
                {
                    if (currentPageCount < totalCount - (totalCount % 255))
                    {
                        totalPageCount = 255;
                    }
                    else
                    {
                        totalPageCount = totalCount % 255;
                    }
                    currentPageCount = currentPageCount % 255;
                }
                currentCount++;
                number = (byte)totalPageCount;
                form = (byte)(currentPageCount + 1);
                byte m = 0x00;
                int height = imageHeight;
                // Height in rows is split into low and high bytes and sent low first, e.g. 300
                // rows gives h2 = 44 and h1 = 1.
                int h1 = height / 256;
                int h2 = height % 256;
                // The offset is fixed at zero here, so both offset bytes are sent as 0.
                int offsetFix = 0;
                int k1 = offsetFix % 256;
                int k2 = offsetFix / 256;
                // Image width converted back to whole millimetres, rounded up, e.g. 141 pixels at
                // 11.81 px/mm gives 12.
                int p = (int)Math.Ceiling(image.Width / PixelCountPerMM);
                bytes.AddRange(CustomCommandBytes.SetLabelParameters);
                bytes.Add((byte)h2);
                bytes.Add((byte)h1);
                bytes.Add((byte)k1);
                bytes.Add((byte)k2);
                bytes.Add((byte)p);
                bytes.Add(m);
                bytes.Add(number);
                bytes.Add(form);
                // Rows are collected separately because the header needs their total byte count
                // before they are appended.
                List<byte> bytes2 = new List<byte>();
                //开始计算图片数据，并装入命令列表
                int[] valueArr = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };
                for (int y = 0; y < image.Height; y++)
                {
                    bytes2.AddRange(CustomCommandBytes.PrintLine);
                    bytes2.Add((byte)perRowCount);

                    int grayIndex = 0;
                    int xIndex = 0;
                    for (int i = 0; i < perRowCount; i++)
                    {//循环每一行，8位为一个字节 从左到右，从上到下
                        int sumValue = 0;
                        for (int xj = 0; xj < 8 && xIndex < image.Width; xIndex++, xj++)
                        {
                            Color pxiel = image.GetColor(xIndex, y);
                            if (IsBlack(pxiel))
                            {
                                int value = valueArr[xj];
                                sumValue += value;
                            }
                            grayIndex += 3;
                        }
                        bytes2.Add((byte)sumValue);
                    }
                    CurrentPrintTask!.PrintRowIndex++;
                }

                GC.Collect();//强制 CLR 立即为所有代释放内存
                GC.WaitForPendingFinalizers();//挂起当前线程直到由终结器线程处理终结器队列
                GC.Collect();//强制 CLR 立即为所有代释放内存，包括所有不可达对象

                // The total length is split into four bytes, least significant first, e.g. 70000
                // bytes gives 112, 17, 1, 0.
                int sizeByte3 = bytes2.Count / (256 * 256 * 256);
                int sizeByte2 = (bytes2.Count - (sizeByte3 * 256 * 256 * 256)) / (256 * 256);
                int sizeByte1 = (bytes2.Count - (sizeByte3 * 256 * 256 * 256) - (sizeByte2 * 256 * 256)) / (256);
                int sizeByte0 = (bytes2.Count) % 256;
                bytes.Add((byte)sizeByte0);
                bytes.Add((byte)sizeByte1);
                bytes.Add((byte)sizeByte2);
                bytes.Add((byte)sizeByte3);
                bytes.AddRange(bytes2);
                return bytes.ToArray();
            }
      
        }

        /// <summary>
        /// Packages go out in order. The first is sent without polling and each later one only
        /// after WaitForPrinterReady without forced error checking. The first failure stops the
        /// sequence.
        /// </summary>
        protected override PrinterError Send(List<byte[]> packages)
        {
            var isFirstSend = true;
            foreach (var package in packages)
            {
                if (isFirstSend||WaitForPrinterReady(false, 60000))
                {
                    isFirstSend = false;
                    var error=base.Send(package);
                    if (error!= PrinterError.NoError)
                    {
                        return error;
                    }
                }
                else
                {
                    // When the device is not ready, this returns the recorded error, or Offlined
                    // when none was recorded.
                    if (LastError != null)
                    {
                        return LastError.Value;
                    }
                    else
                    {
                        return PrinterError.Offlined;
                    }
                }
            }
            return PrinterError.NoError;
        }

        /// <summary>
        /// 定制点，可由不同机型重写   获取状态最大尝试次数
        /// </summary>
        /// <returns></returns>
        protected virtual int GetMaxTryGetStateCount()
        {
            return 5;
        }
        /// <summary>
        /// This overload always forces the detailed error query when the device reports ready.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            return WaitForPrinterReady(true,timeOut);
        }
        /// <summary>
        /// Polls the status byte until it shows ready or an error, the device stops answering, or
        /// timeOut milliseconds pass. A busy status keeps the loop polling.
        /// </summary>
        public virtual bool WaitForPrinterReady( bool forceCheckError=false,int timeOut=60000)
        {
            double timeSpaned = 0;
            DateTime  nowTime =DateTime.Now;
            // Reset so that an error left from an earlier wait does not decide this one.
            LastError = PrinterError.NoError;
            // Drops queued replies so the next read belongs to this status request.
            UsbDevice.ClearReadChannel();
            //1 持续发命令查状态，直到超时
            while (timeSpaned<timeOut)
            {
                // Elapsed time is measured at the top of each pass, so a pass that starts before
                // the deadline runs to its end even if it overruns.
                timeSpaned = (DateTime.Now - nowTime).TotalMilliseconds;
                var data = UsbDevice.WriteAndRead(CustomCommandBytes.GetState, 2000);
                int count = 0;
                int maxCount = 15;
                // When the device gives no reply, this retries up to 15 times, 100 ms apart. An
                // "OK" acknowledgement is discarded as if nothing came back, so only a status
                // reply ends the retries early.
                for (; data == null && count < maxCount; count++)
                {
                    Thread.Sleep(100);
                    data = UsbDevice.WriteAndRead(CustomCommandBytes.GetState, 2000);
                    if (IsOk(data))
                    {
                        data=null;
                        continue;
                    }
                }

                // If the retries ran out, the counter is reset so the drain loop below gets its
                // own budget of 15 reads.
                if (count == maxCount)
                {
                    count = 0;
                }

                // A reply longer than one byte is read again, up to the remaining count, until a
                // single-byte status arrives. If the printer state turns Offline meanwhile, the
                // wait is abandoned.
                while (data != null && data.Length > 1 && count < maxCount)
                {
                    System.Threading.Thread.Sleep(100);
                    if (State == PrinterState.Offline)
                    {
                        return false;
                    }
                    data = UsbDevice.Read(2000);
                    count++;
                }
                if (data != null && data.Length >= 1)
                {
                    // BitArray indexes a byte from its least significant bit, so array[4] is mask
                    // 0x10 and array[5] is 0x20. A reply of 0x10 counts as ready and 0x20 as busy.
                    BitArray array = new BitArray(new byte[] { data[0] });
                    if (array[4])//相当于返回准备信号
                    {
                        // With forced checking, the error query decides: LastError stays NoError
                        // only if no error bit is set and the ribbon check passes.
                        if (forceCheckError)
                        {
                            OnError();
                            return LastError==PrinterError.NoError;
                        }
                        else
                        {
                            // Without forced checking, a recorded MaterialError still counts as
                            // ready.
                            if (LastError != PrinterError.NoError)
                            {
                                return LastError == PrinterError.MaterialError;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    //2 等打印忙完
                    else if (array[5])
                    {
                        // Busy: pause briefly and poll again in the next pass.
                        System.Threading.Thread.Sleep(10);
                    }
                    else//3 返回错误状态
                    {
                        // Neither ready nor busy. When OnError is skipped, the result rests on
                        // LastError as it was reset at the start of this call.
                        if (forceCheckError)
                        {
                            OnError();
                        }
                        return LastError==PrinterError.NoError;
                    }
                }
                else
                {
                    // No status byte after all retries is reported as offline.
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }
            LastError = PrinterError.Offlined;
            return false;
        }

        /// <summary>
        /// Matches the two-byte ASCII acknowledgement "OK", which the status and ribbon reads treat
        /// as no data or retry on.
        /// </summary>
        protected bool IsOk(byte[]? data)
        {
            return data != null && data.Length == 2 && data[0] == (byte)'O' && data[1] == (byte)'K';
        }

        /// <summary>
        /// 检查色带是否存在
        /// </summary>
        /// <param name="maxCount">检查次数</param>
        /// <returns></returns>
        protected virtual bool CheckRibbon(int maxCount = 3)
        {
            UsbDevice.ClearReadChannel();
            var ribbonInfo = UsbDevice.WriteAndRead(CustomCommandBytes.GetRibbonInfo, 2000);
            // No reply is taken as ribbon present, so a silent device does not fail the check.
            if (ribbonInfo == null || ribbonInfo.Length == 0)
            {
                return true;

            }
            else if (ribbonInfo[0] == 0x00)
            {
                if (ribbonInfo.Length > 1)
                {
                    for (int i = 1; i < ribbonInfo.Length; i++)
                    {
                        if (ribbonInfo[i] > 0)
                        {
                            return true;
                        }
                    }
                    LastError = PrinterError.OutOfCarbonRibbon;
                    return false;
                }
            }
            else
            {
                // An "OK" acknowledgement is retried. With maxCount 3, three such replies in a row
                // end in true without any ribbon data.
                if (IsOk(ribbonInfo))
                {
                    maxCount--;
                    return maxCount<=0||CheckRibbon(maxCount);
                }
                // Any other leading byte is reported as a ribbon fault.
                LastError = PrinterError.RibbonException;
                return false;
            }
            return true;
        }

        /// <summary>
        /// An override returning false makes OnError clear the error without querying the ribbon.
        /// </summary>
        protected virtual bool NeedCheckRibbon()
        {
            return true;
        }

        /// <summary>
        /// Reads the version as ASCII and caches whether the row-by-row format applies. With no
        /// reply Version stays null, so the next NeedSendPrintLineAboutData call asks the device
        /// again.
        /// </summary>
        protected virtual void CheckHardwareVersion()
        {
            UsbDevice.ClearReadChannel();
            var versionInfo = UsbDevice.WriteAndRead(CustomCommandBytes.GetHardwareVersionCmd, 2000);
            if (versionInfo == null || versionInfo.Length == 0)
            {
                return;
            }
            var hardwareVersion= Encoding.ASCII.GetString(versionInfo);
            Version = hardwareVersion;
            if (DotVersionCompare(Version)>=0)
            {
                needSendPrintLine = true;   
            }
        }

        /// <summary>
        /// Queries the device only until a version has been read. After that it returns the cached
        /// flag with no device traffic.
        /// </summary>
        protected virtual bool NeedSendPrintLineAboutData()
        {
            if (Version == null)
            {
                CheckHardwareVersion();
            }
            return needSendPrintLine;
        }

        /// <summary>
        /// Reference version compared with the device version. Devices that compare lower at the
        /// first differing field get the row-by-row format.
        /// </summary>
        public virtual string VersionMaxForSendLineCommand { get; } = "00.20.01";

        /// <summary>
        /// Returns 1 when the reference is higher at the first differing field, -1 when it is
        /// lower, and 0 for a blank string. It returns -2 when the string has no 'v' or when all
        /// compared fields match. The device fields are taken after the first 'v', e.g. "v00.19.05"
        /// against "00.20.01" differs at 20 &gt; 19 and returns 1. Fields that are not integers
        /// make int.Parse throw.
        /// </summary>
        private int DotVersionCompare(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return 0;
            }

            var Compareversion = VersionMaxForSendLineCommand;

            var compareVersion = Compareversion.Split(new char[] { '.' } , StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();  //版本比较列表
            var splitStrings = version.Split('v');
            if (splitStrings.Length > 1)
            {
                var versionStringList = splitStrings[1].Split(new char[] { '.' } , StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(); //从指令中取的版本字符串
                // Only as many fields as the shorter list holds are compared, so "v00.20" matches
                // the first two fields of "00.20.01" and yields -2.
                var countCompare = Math.Min(compareVersion.Count , versionStringList.Count);   //比较较少的位数
                for ( int i = 0; i < countCompare; i++)
                {
                    int curVersion = 0;
                    int compareVersionItem = 0;
                    curVersion = compareVersion[i];
                    compareVersionItem = versionStringList[i];

                    if (curVersion > compareVersionItem)
                    {
                        return 1;
                    }
                    else if (curVersion < compareVersionItem)
                    {
                        return -1;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            return -2;
        }

        /// <summary>
        /// Queries the error code and sets LastError from it. When the reply shows no error, the
        /// ribbon check decides, and a failed ribbon check leaves the error it set.
        /// </summary>
        protected virtual void OnError()
        {
            UsbDevice.ClearReadChannel();
            var data = UsbDevice.WriteAndRead(CustomCommandBytes.GetError, 2000);
            // Up to 15 further attempts, each rewriting the query and sleeping ReadTimeSpan before
            // reading.
            for (int outCount = 0, maxCount = 15;data == null && outCount < maxCount; outCount++)
            {
                UsbDevice.Write(CustomCommandBytes.GetError,10000);
                System.Threading.Thread.Sleep(ReadTimeSpan);
                data = UsbDevice.Read(2000);
                if (data != null)
                {
                    break;
                }
            }
            if (data != null && data.Length >= 1)
            {
                // A two-byte reply carries a code in its second byte. Codes above 7 that are not
                // multiples of 8 are reduced modulo 8, and then 2000 is added, e.g. 11 becomes
                // 2003 and 16 becomes 2016. A zero code falls through to the bit check.
                if (data.Length==2)
                {
                    int errorCode=data[1];
                    if (errorCode>7&&errorCode%8!=0)
                    {
                        errorCode %= 8;
                    }
                    errorCode+= 2000;
                    if (errorCode!=2000)
                    {
                        LastError = (PrinterError)errorCode;
                        return;
                    }
                }
                // The lowest set bit from 2 to 7 of the first byte becomes the error, using the
                // bit index as the PrinterError value, e.g. 0x08 gives (PrinterError)3.
                BitArray array = new BitArray(new byte[] { data[0] });
                for (int i = 2; i < array.Count; i++)
                {
                    if (array[i])
                    {
                        LastError = (PrinterError)i;
                        return;
                    }
                }
            }
            // No error bits were set: the error is cleared, after a passing ribbon check when one
            // is required.
            if (!NeedCheckRibbon())
            {
                LastError = PrinterError.NoError;
                return;
            }
            if (CheckRibbon(3))
            {
                LastError = PrinterError.NoError;
            }
        }

        /// <summary>
        /// Recomputed on every read. It is 300 dpi, about 11.81 px/mm, except when the current task
        /// uses one of the listed tube or heat-shrink materials, which switch to 324 dpi, about
        /// 12.76 px/mm. Every millimetre conversion therefore depends on which task is current.
        /// </summary>
        public override double PixelCountPerMM
        {
            get
            {
                double dpi = DPI;
                if (CurrentPrintTask != null
                    && CurrentPrintTask.PrintItem.Material.id != TubeConsumablesManager.DefLabelSpec6mm.id
                    && CurrentPrintTask.PrintItem.Material.id != TubeConsumablesManager.DefLabelSpec9mm.id
                    && CurrentPrintTask.PrintItem.Material.id != TubeConsumablesManager.DefLabelSpec12mm.id)
                {
                    if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id
                        || CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id
                        || CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id
                        || CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id
                        || CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id
                        || CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
                    {
                        dpi = 324;
                    }
                }
                return dpi / 25.4;
            }
            // Stores into the base property, which the getter above does not read.
            protected set
            {
                base.PixelCountPerMM = value;
            }
        }

        /// <summary>
        /// Knife distance in mm for a material. It is 38 here for every material and can be
        /// overridden per model.
        /// </summary>
        protected virtual double GetCutRelativePosition(Norlenex.WebApi.Model.NorlenexTubeConsumablesSpec? material)
        {
            return 38;
        }

        protected virtual void HalfCut()
        {
            // Sends a standalone half-cut command, separate from the HalfCut bytes that
            // GetPrintData places in the data stream.
            var bytes = CustomCommandBytes.HalfCut;
            UsbDevice.Write(bytes,10000);
        }
        
        /// <summary>
        /// Scales each channel by 255/A to undo alpha before comparing with PrintColorFlag. A pixel
        /// is black if any one channel is below the threshold, so saturated colours print too, e.g.
        /// A = 128 and R = 90 gives about 179 &lt; 188. Fully transparent pixels never print.
        /// </summary>
        protected bool IsBlack(Color color)
        {
            if (color.A>0)
            {   
                var weight = 255d / color.A;
                return color.R * weight < PrintColorFlag || color.G*weight < PrintColorFlag || color.B*weight < PrintColorFlag;
            }
            return false;
        }

        protected virtual void SetHalfCutMode(HalfCutMode halfCutMode)
        {
            var bytes = CustomCommandBytes.SetHalfCutMode;
            // The enum value itself is sent as the last byte.
            bytes[bytes.Length - 1] = (byte)halfCutMode;
            UsbDevice.Write(bytes,10000);
        }
        protected virtual void SetHalfCutDepth(int halfCutDepth)
        {
            var bytes = CustomCommandBytes.SetHalfCutDepth;
            // Depth is sent minus one, so the default depth of 3 is sent as 2.
            bytes[bytes.Length - 1] = (byte)(halfCutDepth - 1);
            UsbDevice.Write(bytes,10000);
        }

        protected virtual void SetMirrorPrint(bool isMirrorPrint)
        {
            var bytes = CustomCommandBytes.SetMirrorPrint;
            bytes[bytes.Length - 1] = isMirrorPrint ? (byte)0x01 : (byte)0x00;
            UsbDevice.Write(bytes,10000);
        }

        public virtual void SetMatarial(Norlenex.WebApi.Model.NorlenexTubeConsumablesSpec? material)
        {
            // GetMaterial supplies a default for null, so the null check matters only for
            // overrides that return null.
            var materialInstruct = GetMaterial(material);
            if (materialInstruct!=null)
            {
                var bytes = CustomCommandBytes.SetMataril;
                bytes[bytes.Length - 1] = materialInstruct.Value;
                UsbDevice.Write(bytes,10000);
            }
        }

        public virtual byte? GetMaterial(Norlenex.WebApi.Model.NorlenexTubeConsumablesSpec? material)
        {
            if (material==null)
            {
                // A null material falls back to the instruct code of DefTubeSpec4q.
                return (byte)TubeConsumablesManager.DefTubeSpec4q.instruct;
            }
            return (byte)material.instruct;
        }

        /// <summary>
        /// True once PrintRowIndex has reached the earliest queued cut row. An empty queue never
        /// cuts.
        /// </summary>
        protected bool IsHalfCutPosition()
        {
            if (CurrentPrintTask!.HalfCutPositions.Count <= 0)
            {
                return false;
            }
            int printRowIndex = CurrentPrintTask!.HalfCutPositions.Peek();
            return CurrentPrintTask!.PrintRowIndex >= printRowIndex;
        }

        protected virtual double GetImageTopFix(Norlenex.WebApi.Model.NorlenexTubeConsumablesSpec material)
        {
            return 0;
        }
        /// <summary>
        /// Per-material correction in mm that GetActualPrintImage applies along the rotated
        /// horizontal axis. It reads the current task's material rather than its argument, and
        /// returns 0 for materials not listed.
        /// </summary>
        protected virtual  double GetImageLeftFix(Norlenex.WebApi.Model.NorlenexTubeConsumablesSpec material)
        {
            double ret = 0;
            if (CurrentPrintTask!.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
            {
                ret = -0.2;
            }
            else if (CurrentPrintTask!.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
            {
                ret = 0.3;
            }
            else if (CurrentPrintTask!.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
            {
                ret = 0.3;
            }
            else if (CurrentPrintTask!.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
            {
                ret = 0.3;
            }
            else if (CurrentPrintTask!.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
            {
                ret = -0.7;
            }

            return ret;
        }
        
        /// <summary>
        /// Rotates the item image by 270° with width and height swapped, then widens the canvas by
        /// a right margin set per material in mm. E.g. a rotated width of 100 pixels on
        /// DefTubeSpec4q, when the current task uses that material (12.76 px/mm), gains about 40.8
        /// pixels, for a width of ceil(140.8) = 141.
        /// </summary>
        public virtual IImage GetActualPrintImage(PrintItem printItem)
        {
            var tmpImage = new TransformImage(printItem.Image);
            tmpImage.Width = printItem.Image.Height;
            tmpImage.Height = printItem.Image.Width;
            tmpImage.Direction = ImageDirection.Rotate270;
            double leftOffset = 0;
            double rightOffset = 0;
            double baseOffset = 0;
            if (printItem.Material.id==TubeConsumablesManager.DefLabelSpec6mm.id)
            {
                rightOffset = 0.8 * PixelCountPerMM;
            }else if (printItem.Material.id==TubeConsumablesManager.DefLabelSpec9mm.id)
            {
                rightOffset = 0 * PixelCountPerMM;
            }
            else if (printItem.Material.id==TubeConsumablesManager.DefLabelSpec12mm.id)
            {
                rightOffset = 0 * PixelCountPerMM;
            }
            else if (printItem.Material.id==TubeConsumablesManager.DefTubeSpec1q.id)
            {
                rightOffset = 5.2 * PixelCountPerMM;
            }else if (printItem.Material.id==TubeConsumablesManager.DefTubeSpec4q.id)
            {
                rightOffset = 3.2*PixelCountPerMM;
            }else if (printItem.Material.id==TubeConsumablesManager.DefTubeSpec6q.id)
            {
                rightOffset = 1.2*PixelCountPerMM;
            }else if (printItem.Material.id==TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
            {
                rightOffset = 6.2*PixelCountPerMM;
            }else if(printItem.Material.id==TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
            {
                rightOffset = 4.7*PixelCountPerMM;
            }
            else if (printItem.Material.id==TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
            {
                rightOffset = 2.3*PixelCountPerMM;
            }
            else
            {
                // Materials not listed get a 12 mm margin.
                rightOffset = 12*PixelCountPerMM;
            }

            baseOffset = tmpImage.Width + leftOffset + rightOffset;
            tmpImage.Width = (int)Math.Ceiling(baseOffset);
            tmpImage.OffsetX =(int)Math.Round(0 + leftOffset, 0,MidpointRounding.AwayFromZero);

            var leftFix = GetImageLeftFix(printItem.Material);
            var topFix = GetImageTopFix(printItem.Material);
            // With no user offset and no fixes, the padded image is returned unchanged.
            if (printItem.OffsetY==0&&printItem.OffsetX==0&&leftFix==0&&topFix==0)
            {
                return tmpImage;
            }
            // Because of the rotation the axes swap: OffsetY and the left fix move the image along
            // OffsetX with the sign inverted, and OffsetX plus the top fix move it along OffsetY.
            // E.g. OffsetY = 1 mm with the DefHeatShrinkTubeSpec4d fix of -0.7 gives -0.3 mm,
            // about -4 pixels at 12.76 px/mm.
            var topOffset =(int)Math.Round( 0 + (-printItem.OffsetY+-leftFix)*PixelCountPerMM,0, MidpointRounding.AwayFromZero);
            tmpImage.OffsetX += topOffset;
            var leftOffSet = (int)Math.Round( 0 + (printItem.OffsetX+topFix)*PixelCountPerMM,0, MidpointRounding.AwayFromZero);
            tmpImage.OffsetY += leftOffSet;
            return tmpImage;
        }

        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            // Builds a copy that carries the adjusted image. Fields not listed, such as
            // IsAtTheStart, are not copied, so GetPrintData reads those from the original item.
            return new PrintItem()
                {
                    Density = printItem.Density,
                    Speed = printItem.Speed,
                    Width = printItem.Width,
                    OffsetX = printItem.OffsetX,
                    OffsetY = printItem.OffsetY,
                    Height = printItem.Height,
                    HalfCutMode=printItem.HalfCutMode,
                    HalfCutDepth=printItem.HalfCutDepth,
                    Material=printItem.Material,
                    Image=GetActualPrintImage(printItem)

                };
        }


        /// <summary>
        /// Appends three rows marking an item boundary, as wide as the adjusted image. SolidLine
        /// sets every pixel and DashLine alternates runs of four set and four clear, e.g. width 10
        /// sets bits 0 to 3 and 8 to 9. Other modes append nothing.
        /// </summary>
        protected virtual void InsertLine(PrintItem printItem, PrintItem actualPrintItem, List<byte> imageBytes, int[] valueArr)
        {
            int lineOffset = 0;
            int edgeWidth = 0;
            double actualWidth = actualPrintItem.Image.Width;
            if (printItem.HalfCutMode == HalfCutMode.SolidLine || printItem.HalfCutMode == HalfCutMode.DashLine)
            {
                var bitArray=new BitArray((int)((lineOffset + actualWidth)));
                if (printItem.HalfCutMode == HalfCutMode.SolidLine)
                {
                    for (int i = lineOffset; i < lineOffset + actualWidth; i++)
                    {
                        // With lineOffset and edgeWidth both zero, this test passes for every
                        // position inside the width.
                        if (lineOffset + actualWidth - i > edgeWidth)
                        {
                            bitArray[i] = true;
                        }

                    }
                }
                else
                {
                    bool isShow = true;
                    int isShowMaxWidth = 4;
                    int isShowWidth = 0;
                    for (int i = lineOffset; i < lineOffset + actualWidth; i++)
                    {
                        if (isShow && lineOffset + actualWidth - i > edgeWidth)
                        {
                            bitArray[i] = true;
                        }

                        isShowWidth++;
                        if (isShowWidth >= isShowMaxWidth)
                        {
                            isShow = !isShow;
                            isShowWidth = 0;
                        }
                    }
                }
                for (int y = 0; y < 3; y++)
                {
                    
                    imageBytes.AddRange(CustomCommandBytes.PrintLine);
                    
                    // Bits are packed like image rows, high bit first, and a partial last byte is
                    // padded with zeros.
                    int perRowCount2 = (int)Math.Ceiling(bitArray.Length / 8.0);//每行像素点字节数
                    imageBytes.Add((byte)perRowCount2);
                    for (int i = 0; i < perRowCount2; i++)
                    {//循环每一行，8位为一个字节 从左到右，从上到下
                    
                        int sumValue = 0;
                        for (int xj = 0; xj < 8; xj++)
                        {
                            var index = i * 8 + xj;
                            if (index >= bitArray.Length)
                            {
                                break;
                            }
                            if (bitArray[index])
                            {
                                int value = valueArr[xj];
                                sumValue += value;
                            }
                        }
                        imageBytes.Add((byte)sumValue);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the task on a background thread. It waits for the device, then prints each
        /// paragraph's image RepeatCount times, starting from that paragraph's PrintedCount, and
        /// waits for ready after every copy.
        /// </summary>
        protected override  void ExecutePrintTask(PrintTask printTask)
        {
            // Removed from the pending list before the thread starts.
            PrintTaskList.Remove(printTask);
            printTask.State = PrintTaskState.Printing;
            State = PrinterState.Printing;
            _printTaskThread = new Thread(() =>
            {
                try
                {
                    var tubePrintTask = (TubeMarkingPrintTask)printTask;
                    var currentPrintIndex = printTask.PrintedCount;
                    CurrentPageIndex = currentPrintIndex;
                    // These page counters feed the header of the single-block data format.
                    TotalPageCount = tubePrintTask.GetTotalPrintCount();
                    if (!WaitForPrinterReady(false, 60000))
                    {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        OnPrintTaskCompleted(printTask);
                        return;
                    }

                    // Makes the first GetPrintData call of the task add the leading separator
                    // line. It is cleared right after the first copy's data is built.
                    printTask.PrintItem.IsAtTheStart = true;
                    foreach (var paragraphInfo in printTask.PrintItem.Paragraphs)
                    {
                        // A Canceled or Fault state is checked between paragraphs and between
                        // copies, so a copy already being sent is finished first.
                        if (printTask.State == PrintTaskState.Canceled || printTask.State == PrintTaskState.Fault)
                        {
                            //取消或失败
                            OnPrintTaskCompleted(printTask);
                            return;
                        }
                        // Paragraphs already fully printed are skipped, which lets a task pick up
                        // where its counters stopped.
                        if (paragraphInfo.PrintedCount < paragraphInfo.RepeatCount)
                        {
                            tubePrintTask.SetCurrentParagraphIndex(paragraphInfo.ParagraphIndex);
                            // Each paragraph's image is built once, reused for all its copies, and
                            // disposed after the last one.
                            printTask.PrintItem.Image = tubePrintTask.GetParagraphImageHandler(paragraphInfo);
                            for (int i = paragraphInfo.PrintedCount; i < paragraphInfo.RepeatCount; i++)
                            {
                                if (printTask.State == PrintTaskState.Canceled ||
                                    printTask.State == PrintTaskState.Fault)
                                {
                                    //取消或失败
                                    OnPrintTaskCompleted(printTask);
                                    return;
                                }

                                byte[] data = GetPrintData(printTask.PrintItem);
                                printTask.PrintItem.IsAtTheStart = false;
                                UsbDevice.Write(data, 10000);
                                // Waits PrintTimeSpan before the status poll that gates the next
                                // copy.
                                System.Threading.Thread.Sleep(PrintTimeSpan);
                                if (!WaitForPrinterReady(false, 60000))
                                {
                                    printTask.PrinterError = GetLastError();
                                    printTask.State = PrintTaskState.Fault;
                                    OnPrintTaskCompleted(printTask);
                                    return;
                                }

                                currentPrintIndex++;
                                paragraphInfo.PrintedCount++;
                                CurrentPageIndex = currentPrintIndex;
                                printTask.UpdateProgress(currentPrintIndex);
                            }
                            printTask.PrintItem.Image.Dispose();
                            printTask.PrintedCount++;
                        }
                    }

                    // OnPrintTaskEnd runs only after every paragraph completes. Cancel and fault
                    // paths return before reaching it.
                    OnPrintTaskEnd(printTask);
                    printTask.State = PrintTaskState.Completed;
                }
                catch (Exception ex)
                {
                    //失败
                    Log.Error($"Error:{ex}");
                    // Any exception is reported as Offlined and the task ends in Fault.
                    printTask.PrinterError = PrinterError.Offlined;
                    printTask.State = PrintTaskState.Fault;
                }

                // Signals completion for the normal and exception paths. Each early return above
                // signals it itself before leaving.
                OnPrintTaskCompleted(printTask);
            });
            // As a background thread, it does not keep the process alive.
            _printTaskThread.IsBackground = true;
            _printTaskThread.Name = "打印线程";
            _printTaskThread.Start();
        }

        public override PrintTask CreatePrintTask(PrintItem printItem, int printCount)
        {
            return new TubeMarkingPrintTask()
            {
                SelectedPrinter = this,
                PrintItem = printItem
            };
        }

        /// <summary>
        /// Feeds the last printed rows to the knife and then sends GoToFullCutPosition, all in one
        /// write.
        /// </summary>
        protected override void OnPrintTaskEnd(PrintTask printTask)
        {
            Log.Debug("PrintTaskEnd");
            List<byte> bytes = new List<byte>();
            if (NeedSendPrintLineAboutData())
            {
                //计算切割位置
                if (printTask.PrintItem.HalfCutMode == HalfCutMode.HalfCut)
                {
                    // Each pending cut is reached by writing one fixed three-byte row sequence per
                    // missing row, advancing PrintRowIndex, then the HalfCut command. E.g. with
                    // PrintRowIndex at 600 and row 1049 queued, 449 rows come before the cut. A
                    // position already passed gets its cut at once.
                    while (CurrentPrintTask!.HalfCutPositions.Count > 0)
                    {
                        int distance = CurrentPrintTask!.HalfCutPositions.Dequeue() - CurrentPrintTask!.PrintRowIndex;
                        for (int i = 0; i < distance; i++)
                        {
                            CurrentPrintTask!.PrintRowIndex++;
                            bytes.AddRange(new byte[] { 0x16, 0x01, 0x00});
                        }
                        bytes.AddRange(CustomCommandBytes.HalfCut);
                    }
                    //一般情况
                    bytes.AddRange(new byte[] { 0x16, 0x01, 0x00});
                }
                else
                {
                    // Without half cuts, the paper moves the whole knife distance with Forward
                    // commands of at most 255 each. For example, 449 becomes Forward 255 then
                    // Forward 194, and 510 ends with a Forward 0.
                    int fullCutDistance =(int)Math.Ceiling(( _actualCutPosition * PixelCountPerMM)); 
                    int baseCount = (int)Math.Floor(fullCutDistance / (double)0xFF);
                    for (int i = 0; i < baseCount; i++)
                    {
                        bytes.AddRange(CustomCommandBytes.Forward);
                        bytes.Add(0xFF);
                    }
                    int byteValue = fullCutDistance - baseCount * 0xFF;
                    bytes.AddRange(CustomCommandBytes.Forward);
                    bytes.Add((byte)byteValue);
                }
            }

            // Sent in every mode, after any feeding bytes.
            bytes.AddRange(CustomCommandBytes.GoToFullCutPosition);
            //通过指令前进使得打印内容到达切割位置
            UsbDevice.Write(bytes.ToArray(),10000);
        }
    }
}
