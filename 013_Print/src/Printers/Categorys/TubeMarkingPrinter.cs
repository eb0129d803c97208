/*
 * Drives a USB tube-marking printer: it configures the device from a print item, turns each item's
 * image into device command bytes and streams them from a background thread, polling device status
 * between pieces. ExecutePrintTask calls OnPrintTaskBegin to send density, half-cut and material
 * settings and seed the half-cut queue. For every pending copy of every paragraph it then calls
 * GetPrintData, writes the bytes and waits in WaitForPrinterReady, and it finishes with
 * OnPrintTaskEnd, which feeds out and cuts. GetPrintData picks one of two encodings from the
 * hardware version reply, which is cached in Version and needSendPrintLine. The current task's
 * PrintRowIndex and HalfCutPositions queue are shared across these calls, so printed rows and cut
 * positions are counted on the same row scale.
 */
using Norlenex.WebApi.Model;
using RFID;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Utils;
using Print.Printers;
using System.Threading;
using Print.TubeMarking;
using Print.Series;
using System.Text;

namespace Print.Printers.Categorys
{
    public class TubeMarkingPrinter : USBPrinter
    {
        /// <summary>
        /// Set to true only by CheckHardwareVersion, when the reported version is blank or ranks
        /// below VersionMaxForSendLineCommand. Once true, it selects the row-by-row encoding with
        /// half-cut handling in GetPrintData and the feed-out in OnPrintTaskEnd.
        /// </summary>
        bool needSendPrintLine = false;//Applied for older versions.内卷参数


        /// <summary>
        /// Distance in millimetres used for cut positions, reset from GetCutRelativePosition at
        /// each task start and converted to rows with PixelCountPerMM. For example, 38 mm at 300
        /// DPI is ceiling(38 × 11.811) = 449 rows.
        /// </summary>
        protected double _actualCutPosition = 38;//切刀偏移量

        /// <summary>
        /// Threshold for IsBlack: a pixel prints when any colour channel, scaled back to full
        /// opacity, falls below this value.
        /// </summary>
        public int PrintColorFlag = 188;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vpath">vid_pid</param>
        public TubeMarkingPrinter(string vpath)
            : base(vpath)
        {
        }

        /// <summary>
        /// 初始化默认属性值
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            // Base defaults are set first, so every assignment below overrides them for this
            // series.
            base.InitializeDefaultProperty();

            PrintCmdMode = PrintCmdMode.Custom;

            SeriesType = PrinterSeriesType.TubeMarkingSeries;

            // Density ranges from 1 to 5; SetPrintDensity sends it minus one, so the default 3
            // goes out as 2.
            MaxDensity = 5;

            MinDensity = 1;

            DefaultDensity = 3;

            // Only continuous media is offered, which matches SetPaperType's mapping of None to
            // the continuous command.
            PaperTypes = new List<PaperGapType>()
                {
                    PaperGapType.None
                };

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

            // 300 DPI gives about 11.811 pixels per millimetre. PixelCountPerMM's getter
            // recomputes from DPI on every read and raises it to 324 for some tube materials, so
            // the value stored on the next line is not what the getter returns.
            DPI = 300;

            PixelCountPerMM = DPI / 25.4;

            MaxHalfCutDepth = 10;

            MinHalfCutDepth = 0;

            // The default depth 3 is sent as 2 by SetHalfCutDepth; the minimum 0 becomes (byte)-1,
            // which is 255.
            DefaultHalfCutDepth = 3;

            // Clearing Version makes the first NeedSendPrintLineAboutData call query the hardware
            // version.
            Version = null;
        }
        /// <summary>
        /// 当前打印任务
        /// </summary>
        public TubeMarkingPrintTask CurrentPrintTask
        {
            get
            {
                // Typed view of the base task; the cast throws if the base holds a different
                // PrintTask type.
                return (TubeMarkingPrintTask)base.CurrentPrintTask;
            }
            set
            {
                base.CurrentPrintTask = value;
            }
        }

        /// <summary>
        /// 当打印任务开始时触发
        /// </summary>
        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            // The settings go out in this order, each as its own USB write, before any image data.
            SetPrintDensity(printTask.PrintItem.Density);

            SetHalfCutMode(printTask.PrintItem.HalfCutMode);

            SetHalfCutDepth(printTask.PrintItem.HalfCutDepth);

            SetMatarial(printTask.PrintItem.Material);

            // The row counter and cut queue start fresh for each task; GetPrintData and
            // OnPrintTaskEnd count positions against them.
            CurrentPrintTask.PrintRowIndex = 0;
            CurrentPrintTask.HalfCutPositions = new Queue<int>();

            // Read after the task is current, because PixelCountPerMM depends on the current
            // task's material.
            _actualCutPosition = GetCutRelativePosition(printTask.PrintItem.Material);



            bool isNew = NeedSendPrintLineAboutData();
            if (printTask.PrintItem.HalfCutMode == HalfCutMode.HalfCut && isNew)
            {
                // In half-cut mode with the row-by-row encoding, the first cut is queued one cut
                // distance from row 0, for example row 449 at 300 DPI. GetPrintData issues it once
                // the row counter reaches that value.
                CurrentPrintTask.HalfCutPositions.Enqueue((int)Math.Ceiling(_actualCutPosition * this.PixelCountPerMM));
            }
        }

        /// <summary>
        /// 获取错误原因
        /// </summary>
        public override PrinterError? GetLastError()
        {
            return LastError;
        }

        /// <summary>
        /// 设置纸张类型
        /// </summary>
        /// <param name="paperType">纸张类型</param>
        public override void SetPaperType(PaperGapType paperType)
        {
            byte[] cmd = null;

            // Hole has no command here, so cmd stays null and nothing is written.
            switch (paperType)
            {
                case PaperGapType.None:
                    cmd = CustomCommandBytes.SetPaperType_Continuous;
                    break;
                case PaperGapType.Hole:
                    break;
                case PaperGapType.Gap:
                    cmd = CustomCommandBytes.SetPaperType_Gap;
                    break;
                case PaperGapType.Black:
                    cmd = CustomCommandBytes.SetPaperType_Black;
                    break;
            }

            if (cmd != null)
            {
                UsbDevice.Write(cmd);
            }
        }

        /// <summary>
        /// 设置打印浓度
        /// </summary>
        /// <param name="density">浓度值</param>
        public override void SetPrintDensity(int density)
        {
            byte[] cmd = CustomCommandBytes.SetPrintDensity;
            // The last byte of the command carries density minus one, so 1..5 becomes 0..4.
            cmd[cmd.Length - 1] = (byte)(density - 1);

            UsbDevice.Write(cmd);
        }

        public override void SetPrintSpeed(int speed)
        {
            byte[] cmd = CustomCommandBytes.SetPrintSpeed;
            // Uses the same encoding as density: speed minus one in the last byte.
            cmd[cmd.Length - 1] = (byte)(speed - 1);
            UsbDevice.Write(cmd);
        }

        /// <summary>
        /// 获取打印数据
        /// </summary>
        /// <param name="printItem">打印项</param>
        public override byte[] GetPrintData(PrintItem printItem)
        {
            // Works on the rotated and padded copy from GetActualPrintItem; that copy's height is
            // the number of rows sent.
            PrintItem actualPrintItem = GetActualPrintItem(printItem);
            IImage image = actualPrintItem.Image;

            // Eight pixels per byte, rounded up: a row 100 pixels wide takes 13 bytes, and the
            // last byte uses only its top 4 bits.
            int bytesWidth = (int)Math.Ceiling(image.Width / 8.0);
            int totalRowCount = image.Height;

            // True selects the row-by-row encoding below; false selects the framed encoding in the
            // else branch.
            bool isNew = NeedSendPrintLineAboutData();

            if (isNew)
            {
                List<byte> imageBytes = new List<byte>();

                // Bit weights for pixel positions 0..7 within a byte, most significant bit first.
                int[] valueArr = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };
                // Only the first item of a task gets a leading line; every item gets a trailing
                // one after its rows.
                if (printItem.IsAtTheStart)
                {
                    this.InsertLine(printItem, actualPrintItem, imageBytes, valueArr);
                }

                for (int i = 0; i < image.Height; i++)
                {
                    // Each row is the PrintLine command, then a one-byte count of data bytes, then
                    // the packed pixels.
                    imageBytes.AddRange(CustomCommandBytes.PrintLine);

                    imageBytes.Add((byte)bytesWidth);

                    int pixleCount = 0;
                    for (int j = 0; j < bytesWidth; j++)
                    {
                        int value = 0;
                        // The pixleCount bound stops the last byte early when the width is not a
                        // multiple of 8, which leaves its low bits zero.
                        for (int k = 0; k < 8 && pixleCount < image.Width; k++)
                        {
                            Color c = image.GetColor(pixleCount, i);
                            if (IsBlack(c))
                            {
                                int tempValue = valueArr[k];
                                value += tempValue;
                            }
                            pixleCount++;
                        }
                        imageBytes.Add((byte)value);
                    }

                    // The counter runs across all items of the task, so queued cut positions are
                    // absolute row numbers.
                    CurrentPrintTask.PrintRowIndex++;
                    if (printItem.HalfCutMode == HalfCutMode.HalfCut)
                    {
                        // A cut is emitted after the first row whose index reaches the queue head.
                        // At most one cut is emitted per row.
                        if (IsHalfCutPosition())
                        {
                            imageBytes.AddRange(CustomCommandBytes.HalfCut);
                            CurrentPrintTask.HalfCutPositions.Dequeue();
                        }
                    }
                }

                if (printItem.HalfCutMode == HalfCutMode.HalfCut)
                {
                    // Queues the next cut one cut distance past this item's last row. Trace at 449
                    // rows per distance with 300-row items: 449 is queued at the start; item 1
                    // ends at row 300 and queues 749; item 2 cuts after row 449 and queues 1049.
                    CurrentPrintTask.HalfCutPositions.Enqueue(CurrentPrintTask.PrintRowIndex + (int)Math.Ceiling(_actualCutPosition * this.PixelCountPerMM));
                }

                // The trailing line is added after the cut position is queued, and InsertLine does
                // not advance PrintRowIndex, so these rows are not counted.
                InsertLine(printItem, actualPrintItem, imageBytes, valueArr);

                // Forces a full collection, waits for finalizers, then collects again so objects
                // released by finalizers are also reclaimed before the bytes are returned.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                return imageBytes.ToArray();
            }//旧的绘图
            else
            {
                List<byte> result = new List<byte>();

                byte subPage = 1;
                byte pageIndex = 1;

                var pageCount = this.TotalPageCount;
                var currentPageIndex = this.CurrentPageIndex;

                var actPageCount = pageCount;
                var actCurrentPageIndex = currentPageIndex;
                // The one-byte page fields count within blocks of 255 pages. Trace with 600 pages:
                // 600 % 255 = 90, so pages 0..509 report a count of 255 and pages 510..599 report
                // 90. Page 520 reports index 520 % 255 + 1 = 11.
                if (pageCount > 255)
                {
                    if (currentPageIndex < pageCount - pageCount % 255)
                    {
                        actPageCount = 255;
                    }
                    else
                    {
                        actPageCount = pageCount % 255;
                    }
                    actCurrentPageIndex = currentPageIndex % 255;
                }
                subPage = (byte)(actPageCount);
                pageIndex = (byte)(actCurrentPageIndex + 1);

                byte rightSide = 0;



                // The row count goes out as a low byte then a high byte; for example, 300 rows
                // gives 44 and 1.
                int rowCount = totalRowCount;     // 数据行数
                int heightData = rowCount / 256;
                int heightStart = rowCount % 256;

                // valueA is always 0 here, so both pointer bytes are sent as 0.
                int valueA = 0;
                int left = (int)(valueA % 256.0);     // 指针
                int right = (int)(valueA / 256.0);     // 指针

                // Width in millimetres, rounded up, taken from the rotated image's width in
                // pixels.
                int getWidth = (int)Math.Ceiling(image.Width / this.PixelCountPerMM);


                result.AddRange(CustomCommandBytes.SetLabelParameters);

                result.Add((byte)heightStart);
                result.Add((byte)heightData);
                result.Add((byte)left);
                result.Add((byte)right);
                result.Add((byte)getWidth);
                result.Add(rightSide);
                result.Add(subPage);
                result.Add(pageIndex);

                // Rows are encoded as in the row-by-row branch but without half cuts or inserted
                // lines. They are collected separately so their total length can be written ahead
                // of them.
                List<byte> imageBytesOld = new List<byte>();

                int[] valueArr = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };

                for (int i = 0; i < image.Height; i++)
                {
                    imageBytesOld.AddRange(CustomCommandBytes.PrintLine);

                    imageBytesOld.Add((byte)bytesWidth);

                    int pixleCount = 0;
                    for (int j = 0; j < bytesWidth; j++)
                    {
                        int value = 0;
                        for (int k = 0; k < 8 && pixleCount < image.Width; k++)
                        {
                            Color c = image.GetColor(pixleCount, i);
                            if (IsBlack(c))
                            {
                                int tempValue = valueArr[k];
                                value += tempValue;
                            }
                            pixleCount++;
                        }

                        imageBytesOld.Add((byte)value);
                    }

                    CurrentPrintTask.PrintRowIndex++;

                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                // Length of the row data in four bytes, least significant first. Trace for 70000
                // bytes: number4 = 0, nums3 = 1, nums2 = (70000 − 65536) / 256 = 17 and num1 =
                // 112, and 65536 + 17 × 256 + 112 = 70000.
                int number4 = imageBytesOld.Count / 16777216;
                int nums3 = (imageBytesOld.Count - number4 * 256 * 256 * 256) / 65536;
                int nums2 = (imageBytesOld.Count - number4 * 256 * 256 * 256 - nums3 * 256 * 256) / 256;
                int num1 = imageBytesOld.Count % 256;

                result.Add((byte)num1);
                result.Add((byte)nums2);
                result.Add((byte)nums3);
                result.Add((byte)number4);
                result.AddRange(imageBytesOld);

                return result.ToArray();

            }


        }
        /// <summary>
        /// 发送打印图像数据
        /// </summary>
        protected override PrinterError Send(List<byte[]> packages)
        {
            // Only the first package goes out without a status poll. Each later package waits up
            // to 60 seconds for readiness, without the forced error query.
            bool first = true;
            foreach (byte[] package in packages)
            {
                if (first || WaitForPrinterReady(false, 60000))
                {
                    first = false;

                    var errorValue = base.Send(package);

                    // Stops at the first package the base send rejects and returns its error.
                    if (errorValue != 0)
                    {
                        return errorValue;
                    }
                }
                else
                {
                    // A failed wait reports the error it recorded, or Offlined if none was
                    // recorded.
                    if (LastError != null)
                    {
                        return LastError.Value;
                    }
                    return PrinterError.Offlined;
                }
            }
            return PrinterError.NoError;
        }

        /// <summary>
        /// 获取最大重试数
        /// </summary>
        /// <returns>最大重试数</returns>
        protected virtual int GetMaxTryGetStateCount()
        {
            return 5;
        }

        /// <summary>
        /// 等待打印机准备好
        /// </summary>
        /// <param name="timeOut">超时时间</param>
        /// <returns>打印机是否准备就绪</returns>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            // This overload forces the error query through OnError, unlike the calls in Send and
            // ExecutePrintTask.
            return WaitForPrinterReady(true, timeOut);
        }
        public virtual bool WaitForPrinterReady(bool forceCheckError = false, int timeOut = 60000)
        {
            // Polls the status byte until a decisive reply arrives or timeOut milliseconds pass.
            // Elapsed time is measured at the top of each pass, so one pass with its retries can
            // run past the limit.
            double costMileSeconds = 0;

            DateTime beginDateTime = DateTime.Now;

            // LastError is reset here, so any value seen below comes from this call's OnError or
            // from the offline branches.
            LastError = PrinterError.NoError;

            UsbDevice.ClearReadChannel();

            while (costMileSeconds < timeOut)
            {
                //超时判断
                costMileSeconds = (DateTime.Now - beginDateTime).TotalMilliseconds;

                byte[] data = UsbDevice.WriteAndRead(CustomCommandBytes.GetState, 2000);

                int tmpCount = 0;
                int tmpMaxCount = 15;
                // Up to 15 retries 100 ms apart when the state poll gets no reply. An "OK" reply
                // here is an acknowledgement, not a state: it is dropped and the poll retried.
                while (data == null && tmpCount < tmpMaxCount)
                {
                    Thread.Sleep(100);
                    data = UsbDevice.WriteAndRead(CustomCommandBytes.GetState, 2000);

                    if (IsOk(data))
                    {
                        data = null;
                    }
                    tmpCount++;
                }

                // The second loop shares this counter. If all 15 retries above were used, the
                // counter restarts from 0; otherwise the second loop gets only the attempts left,
                // for example 11 after 4 were used.
                if (tmpCount == tmpMaxCount)
                {
                    tmpCount = 0;
                }

                // Replies longer than one byte are read over until a single byte arrives, the
                // budget runs out or the printer state turns Offline.
                while (data != null && data.Length > 1 && tmpCount < tmpMaxCount)
                {
                    Thread.Sleep(100);
                    if (this.State == PrinterState.Offline)
                    {
                        return false;
                    }
                    data = UsbDevice.Read(2000);
                    tmpCount++;
                }



                if (data != null && data.Length >= 1)
                {
                    // BitArray numbers bits from the least significant, so index 4 is mask 0x10
                    // and index 5 is mask 0x20.
                    byte[] tmpBytes = new byte[] { data[0] };
                    BitArray dataBits = new BitArray(tmpBytes);

                    if (dataBits[4])
                    {
                        //正在打印，忙碌
                        if (forceCheckError)
                        {
                            OnError();
                            return LastError == PrinterError.NoError;
                        }
                        // Without the forced check, LastError still holds the NoError set above,
                        // so this returns true.
                        return LastError == PrinterError.NoError || LastError == PrinterError.MaterialError;
                    }

                    if (dataBits[5])
                    {
                        //待机
                        Thread.Sleep(10);
                        // Polls again after 10 ms, until the status changes or the time runs out.
                        continue;
                    }

                    // Any other status ends the wait: it reports ready when no error is recorded,
                    // and runs OnError first when the check is forced.
                    if (forceCheckError)
                    {
                        OnError();
                    }

                    return LastError == PrinterError.NoError;
                }
                else
                {
                    // A missing or empty reply after the retries counts as offline.
                    LastError = PrinterError.Offlined;

                    return false;
                }
            }

            // Reached when the loop runs out of time, which includes a timeOut of 0 or less, where
            // the loop never runs.
            LastError = PrinterError.Offlined;

            return false;
        }

        protected bool IsOk(byte[] data)
        {
            // Matches exactly the two ASCII bytes 'O' and 'K'; longer or shorter replies do not
            // match.
            return data != null && data.Length == 2 && data[0] == (byte)'O' && data[1] == (byte)'K';
        }

        /// <summary>
        /// Returns false and sets LastError only on a definite answer. A first byte 0 followed only
        /// by zero bytes gives OutOfCarbonRibbon, and a first byte other than 0 that is not OK
        /// gives RibbonException. A 0 with a nonzero later byte, a lone 0, or no reply returns
        /// true.
        /// </summary>
        protected virtual bool CheckRibbon(int maxCount = 3)
        {
            UsbDevice.ClearReadChannel();

            byte[] data = UsbDevice.WriteAndRead(CustomCommandBytes.GetRibbonInfo, 2000);

            if (data != null && data.Length > 0)
            {
                if (data[0] == 0)
                {
                    if (data.Length > 1)
                    {
                        for (int i = 1; i < data.Length; i++)
                        {
                            if (data[i] > 0) return true;
                        }

                        LastError = PrinterError.OutOfCarbonRibbon;
                        return false;
                    }
                }
                else if (IsOk(data))
                {
                    // An OK acknowledgement triggers a new query. With the default 3, the device
                    // is asked at most three times, and a third OK returns true.
                    maxCount--;
                    if (maxCount > 0)
                    {
                        return CheckRibbon(maxCount);
                    }
                    return true;
                }
                else
                {
                    LastError = PrinterError.RibbonException;

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Overrides that return false make OnError skip the ribbon query.
        /// </summary>
        protected virtual bool NeedCheckRibbon()
        {
            return true;
        }
        /// <summary>
        /// Only a non-empty reply sets Version. With no reply, Version stays null and the query
        /// repeats on the next NeedSendPrintLineAboutData call.
        /// </summary>
        protected virtual void CheckHardwareVersion()
        {
            UsbDevice.ClearReadChannel();

            byte[] data = UsbDevice.WriteAndRead(CustomCommandBytes.GetHardwareVersionCmd, 2000);

            if (data != null && data.Length > 0)
            {
                string version = System.Text.Encoding.ASCII.GetString(data);

                this.Version = version;
                // Trace with the reference 00.20.01: a reply of "v00.19.05" compares 20 > 19 and
                // returns 1, so the flag is set. Replies "v00.20.01" and "v00.21.00" return -2 and
                // -1 and leave it false.
                if (DotVersionCompare(Version) >= 0)
                {
                    this.needSendPrintLine = true;
                }
            }
        }
        /// <summary>
        /// Version serves as the cache marker: once any reply is stored, later calls return the
        /// stored flag without USB traffic.
        /// </summary>
        protected virtual bool NeedSendPrintLineAboutData()//正序内容
        {
            if (this.Version == null)
                CheckHardwareVersion();
            return needSendPrintLine;
        }
        /// <summary>
        /// 主适配
        /// </summary>
        public virtual string VersionMaxForSendLineCommand
        {
            // Reference version for DotVersionCompare, parsed as dot-separated integers. Overrides
            // change which firmware gets the row-by-row encoding.
            get
            {
                return "00.20.01";
            }
        }
        /// <summary>
        /// Returns 0 for a blank version, 1 when the reference is higher at the first differing
        /// component, and -1 when it is lower. It returns -2 when there is no 'v' or when all
        /// compared components match. Only the text between the first and second 'v' is parsed, and
        /// only as many components as both lists have are compared.
        /// </summary>
        private int DotVersionCompare(string version)
        {
            string split_char = ".";
            string vflag = "v";

            string x = VersionMaxForSendLineCommand;
            if (string.IsNullOrWhiteSpace(version))
                return 0;

            var vlist = x.Split(new[] { split_char }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

            var str = version.Split(new[] { vflag }, StringSplitOptions.None);
            if (str.Length > 1)
            {
                var vlist2 = str[1].Split(new[] { split_char }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                var cc = Math.Min(vlist.Count, vlist2.Count);

                for (int i = 0; i < cc; i++)
                {
                    int a = 0;
                    int b = 0;

                    a = vlist[i];
                    b = vlist2[i];

                    if (a > b) return 1;
                    if (a < b) return -1;
                }
            }
            return -2;
        }
        /// <summary>
        /// 错误处理
        /// </summary>
        protected void OnError()
        {
            // Queries the error status and maps it onto LastError. When neither reply field names
            // an error, it falls back to the ribbon check.
            UsbDevice.ClearReadChannel();

            byte[] data = UsbDevice.WriteAndRead(CustomCommandBytes.GetError, 2000);
            int tmpCount = 0;
            int tmpMaxCount = 15;
            // Up to 15 retries, each made of a fresh write, a ReadTimeSpan pause and a separate
            // read.
            while (data == null && tmpCount < tmpMaxCount)
            {
                UsbDevice.Write(CustomCommandBytes.GetError);
                Thread.Sleep(this.ReadTimeSpan);
                data = UsbDevice.Read(2000);

                if (data != null)
                {
                    break;
                }
                tmpCount++;
            }

            if (data != null && data.Length >= 1)
            {
                byte[] tmpBytes = new byte[] { data[0] };
                BitArray dataBits = new BitArray(tmpBytes);
                // A two-byte reply carries a code in its second byte, offset by 2000 into
                // PrinterError. Values above 7 are reduced modulo 8 unless they are multiples of
                // 8: 11 gives 2003 and 16 gives 2016. A 0 gives 2000, which falls through to the
                // bit scan.
                if (data.Length == 2)
                {
                    Int32 value = data[1];
                    if (value > 7 && value % 8 != 0)
                    {
                        value = value % 8;
                    }

                    value = 2000 + value;
                    if (value != 2000)
                    {
                        LastError = (PrinterError)value;
                        return;
                    }
                }
                // Bits 2 to 7 of the first byte are scanned from low to high. The index of the
                // first set bit becomes the error value, so only one error is reported.
                for (int i = 2; i < dataBits.Count; i++)
                {
                    if (dataBits[i])
                    {
                        LastError = (PrinterError)i;
                        return;
                    }
                }
            }

            // Reached when no error was decoded, including when there was no reply at all; a
            // failed ribbon check leaves the error that CheckRibbon set.
            if (!NeedCheckRibbon())
            {
                LastError = PrinterError.NoError;
            }
            else if (CheckRibbon())
            {
                LastError = PrinterError.NoError;
            }
        }
        /// <summary>
        /// 一毫米有多少像素点
        /// </summary>
        public override double PixelCountPerMM
        {
            get
            {
                // Recomputed on every read from DPI, not from the value stored through the setter.
                // The listed tube and heat-shrink materials use 324 DPI, about 12.756 pixels per
                // millimetre. The label branches, all other materials and the case with no current
                // task use DPI, 300 by default, which gives about 11.811.
                double dpi = DPI;
                if (CurrentPrintTask != null)
                {
                    if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
                    {
                    }
                    else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
                    {

                    }
                    else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
                    {

                    }
                    else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id)
                    {
                        dpi = 324;
                    }
                    else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id)
                    {
                        dpi = 324;
                    }
                    else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id)
                    {
                        dpi = 324;
                    }
                    else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
                    {
                        dpi = 324;
                    }
                    else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
                    {
                        dpi = 324;
                    }
                    else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
                    {
                        dpi = 324;
                    }
                }
                return dpi / 25.4;
            }
            protected set
            {
                // Stores the value in the base property, which the getter above never reads.
                base.PixelCountPerMM = value;
            }
        }

        protected virtual double GetCutRelativePosition(NorlenexTubeConsumablesSpec material)
        {
            // Returns 38 mm for every material here; the parameter lets overrides vary the cut
            // distance per material.
            return 38;
        }


        /// <summary>
        /// 半切
        /// </summary>
        protected virtual void HalfCut()
        {
            // Writes the half-cut command on its own, outside any row stream.
            byte[] cmd = CustomCommandBytes.HalfCut;

            UsbDevice.Write(cmd);
        }

        /// <summary>
        /// 当打印任务结束后触发
        /// </summary>
        protected override void OnPrintTaskEnd(PrintTask printTask)
        {
            LogUtil.Debug("PrintTaskEnd");
            List<byte> cmds = new List<byte>();

            // Only the row-by-row encoding gets the feed-out below. Both encodings end with the
            // move to the full-cut position, all sent in one write.
            bool isNew = NeedSendPrintLineAboutData();
            if (isNew)
            {
                if (printTask.PrintItem.HalfCutMode == HalfCutMode.HalfCut)
                {
                    // Flushes the cuts still queued: it appends the fixed three-byte record below
                    // until the counter reaches each position, then cuts. Trace: with the counter
                    // at 600 and 1049 queued, it sends 449 records and one cut. A position already
                    // passed gets the cut with no records.
                    while (CurrentPrintTask.HalfCutPositions.Count > 0)
                    {
                        int htPosition = CurrentPrintTask.HalfCutPositions.Dequeue();
                        var move = htPosition - CurrentPrintTask.PrintRowIndex;
                        for (int i = 0; i < move; i++)
                        {
                            CurrentPrintTask.PrintRowIndex++;
                            cmds.AddRange(new byte[] { 0x16, 0x01, 0x00 });
                        }
                        cmds.AddRange(CustomCommandBytes.HalfCut);
                    }

                    // One more such record follows the last cut.
                    cmds.AddRange(new byte[] { 0x16, 0x01, 0x00 });
                }
                else
                {
                    // Without half cuts, the tape is fed one cut distance in Forward steps of at
                    // most 255: 449 rows gives one step of 255 and one of 194. An exact multiple
                    // such as 510 ends with a step of 0.
                    int doubleCutDistance = (int)Math.Ceiling(_actualCutPosition * this.PixelCountPerMM);
                    int m1 = (int)Math.Floor((doubleCutDistance / 255.0));
                    for (int i = 0; i < m1; i++)
                    {
                        cmds.AddRange(CustomCommandBytes.Forward);
                        cmds.Add(0xff);
                    }
                    int m2 = doubleCutDistance - m1 * 255;
                    cmds.AddRange(CustomCommandBytes.Forward);
                    cmds.Add((byte)m2);
                }
            }
            cmds.AddRange(CustomCommandBytes.GoToFullCutPosition);
            UsbDevice.Write(cmds.ToArray());
        }

        /// <summary>
        /// 判断是否为黑点
        /// </summary>
        protected bool IsBlack(Color color)
        {
            // Fully transparent pixels never print. Channels are multiplied by 255 over alpha
            // before the threshold test: opaque (200,200,200) stays white, opaque (187,187,187)
            // prints, and (100,100,100) at alpha 128 scales to about 199 and stays white.
            if (color.A > 0)
            {
                double flag = 255.0 / color.A;

                if (color.R * flag < PrintColorFlag || color.G * flag < PrintColorFlag || color.B * flag < PrintColorFlag)
                {
                    return true;
                }
            }

            return false;
        }

        protected virtual void SetHalfCutMode(HalfCutMode halfCutMode)
        {
            byte[] cmd = CustomCommandBytes.SetHalfCutMode;

            // The enum's numeric value goes into the last byte unchanged.
            cmd[cmd.Length - 1] = (byte)halfCutMode;

            UsbDevice.Write(cmd);
        }

        protected virtual void SetHalfCutDepth(int halfCutDepth)
        {
            byte[] cmd = CustomCommandBytes.SetHalfCutDepth;
            cmd[cmd.Length - 1] = (byte)(halfCutDepth - 1);

            UsbDevice.Write(cmd);
        }

        public virtual void SetMatarial(NorlenexTubeConsumablesSpec material)
        {
            // Nothing is written when GetMaterial returns null. The version here never returns
            // null, so overrides decide when to skip.
            byte? tmpMaterial = GetMaterial(material);

            if (tmpMaterial != null)
            {
                byte[] cmd = CustomCommandBytes.SetMataril;
                cmd[cmd.Length - 1] = tmpMaterial.Value;

                UsbDevice.Write(cmd);
            }
        }

        public virtual byte? GetMaterial(NorlenexTubeConsumablesSpec material)
        {
            // A missing material falls back to the instruct value of the default 4q tube spec.
            if (material == null)
                return (byte)TubeConsumablesManager.DefTubeSpec4q.instruct;
            else
                return (byte)material.instruct;
        }

        protected bool IsHalfCutPosition()
        {
            // Only the queue head is compared, so after a cut the next position is checked from
            // the following row onward.
            if (CurrentPrintTask.HalfCutPositions.Count <= 0) return false;
            var pos = CurrentPrintTask.HalfCutPositions.Peek();
            return CurrentPrintTask.PrintRowIndex >= pos;
        }
        protected virtual double GetImageTopFix(NorlenexTubeConsumablesSpec material)
        {
            // Every branch leaves fx at 0, so the result is 0 for any material. The branches test
            // the current task's material, not the parameter.
            double fx = 0;
            if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
            {
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id)
            {

            }
            return fx;
        }
        protected virtual double GetImageLeftFix(NorlenexTubeConsumablesSpec material)
        {
            // Correction in millimetres by the current task's material: -0.2 for the 6 mm label;
            // 0.3 for the 9 mm and 12 mm labels and the 2d heat-shrink tube; -0.7 for the 4d; 0
            // otherwise. The parameter is not read.
            double fx = 0;
            if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
            {
                fx = -0.2;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
            {
                fx = 0.3;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
            {
                fx = 0.3;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
            {
                fx = 0.3;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
            {
                fx = -0.7;
            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id)
            {

            }
            else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id)
            {

            }
            return fx;
        }
        /// <summary>
        /// 打印的图片处理服务（高性能，开辟新的占用内存）。
        /// </summary>
        /// <param name="printItem">打印项</param>
        /// <returns></returns>
        public virtual IImage GetActualPrintImage(PrintItem printItem)
        {
            // Marks the wrapper for a 90-degree left rotation and swaps its width and height, so
            // the source's width becomes the number of rows sent.
            TransformImage image = new TransformImage(printItem.Image);
            image.Width = printItem.Image.Height;
            image.Height = printItem.Image.Width;
            image.Direction = ImageDirection.RotateLeft90;
            //1.默认的偏移
            double X = 0;

            // 3.修正的偏移
            double Yfix = 0, Yfix2;
            // Per-material padding in millimetres, added to the rotated width. Materials not
            // listed, including the 2q and 8q tubes, get 12 mm.
            if (printItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
            {
                Yfix = 0.8 * PixelCountPerMM;
            }
            else if (printItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
            {
                Yfix = 0.0 * PixelCountPerMM;
            }
            else if (printItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
            {
                Yfix = 0.0 * PixelCountPerMM;
            }
            else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id)
            {
                Yfix = 5.2 * PixelCountPerMM;
            }
            else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id)
            {
                Yfix = 3.2 * PixelCountPerMM;
            }
            else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id)
            {
                Yfix = 1.2 * PixelCountPerMM;
            }
            else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
            {
                Yfix = 6.2 * PixelCountPerMM;
            }
            else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
            {
                Yfix = 4.7 * PixelCountPerMM;
            }
            else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
            {
                Yfix = 2.3 * PixelCountPerMM;
            }
            else
            {
                Yfix = 12 * PixelCountPerMM;
            }

            // PixelCountPerMM here follows the current task's material. Trace for the 4q tube at
            // about 12.756 px/mm: 3.2 mm is 40.8 px, so a source 84 px high becomes 84 + 40.8 =
            // 124.8, rounded up to 125.
            Yfix2 = image.Width + X + Yfix;
            image.Width = (int)Math.Ceiling(Yfix2);
            image.OffsetX = (int)Math.Round((0 + X), 0, MidpointRounding.AwayFromZero);

            double margin_left = GetImageLeftFix(printItem.Material);
            double margin_top = GetImageTopFix(printItem.Material);
            // With no user offset and no correction, the default offsets stand.
            if (printItem.OffsetY == 0 && printItem.OffsetX == 0 && margin_left == 0 && margin_top == 0)
                return image;
            var a1 = 0;
            // Because of the rotation, the item's OffsetY moves the image along X with its sign
            // flipped, and OffsetX moves it along Y. Example at 300 DPI: OffsetY 1 mm plus a left
            // fix of 0.3 gives −1.3 × 11.811 = −15.35, rounded to −15.
            image.OffsetX += (int)Math.Round(a1 + (-printItem.OffsetY + -margin_left) * this.PixelCountPerMM, 0, MidpointRounding.AwayFromZero);
            a1 = 0;
            image.OffsetY += (int)Math.Round(a1 + (printItem.OffsetX + margin_top) * this.PixelCountPerMM, 0, MidpointRounding.AwayFromZero);
            return image;
        }
        /// <summary>
        /// 打印的图片处理服务（高性能，开辟新的占用内存）。
        /// </summary>
        /// <param name="printItem">打印项</param>
        /// <returns></returns>
        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            // Copies the settings onto a new item that carries the transformed image. IsAtTheStart
            // is not copied, so GetPrintData reads it from the original item.
            PrintItem actualPrintItem = new PrintItem();
            actualPrintItem.Density = printItem.Density;
            actualPrintItem.Speed = printItem.Speed;
            actualPrintItem.Width = printItem.Width;
            actualPrintItem.OffsetX = printItem.OffsetX;
            actualPrintItem.OffsetY = printItem.OffsetY;
            actualPrintItem.Height = printItem.Height;
            actualPrintItem.HalfCutMode = printItem.HalfCutMode;
            actualPrintItem.HalfCutDepth = printItem.HalfCutDepth;
            actualPrintItem.Material = printItem.Material;
            actualPrintItem.Image = GetActualPrintImage(printItem);

            return actualPrintItem;
        }

        /// <summary>
        /// 在半切开始和半切点插入两条实线。
        /// </summary>
        /// <param name="printItem">打印项</param>
        /// <param name="actualPrintItem">actual item</param>
        /// <param name="imageBytes">写入到的byte[]</param>
        /// <param name="valueArr">标志的8个字节</param>
        protected virtual void InsertLine(PrintItem printItem, PrintItem actualPrintItem, List<byte> imageBytes, int[] valueArr)
        {
            // Emits nothing unless the mode is SolidLine or DashLine; in those modes it emits
            // three identical rows spanning the full rotated width. With offsetX and offsetYMax
            // both 0, every index passes the range test.
            int offsetX = 0;
            int offsetYMax = 0;

            int r2width = actualPrintItem.Image.Width;

            // 画线
            if (printItem.HalfCutMode == HalfCutMode.SolidLine || printItem.HalfCutMode == HalfCutMode.DashLine)
            {
                BitArray dataTempBits = new BitArray(offsetX + r2width);

                if (printItem.HalfCutMode == HalfCutMode.SolidLine)
                {
                    for (int i = offsetX; i < offsetX + r2width; i++)
                    {
                        if ((offsetX + r2width - i) > offsetYMax)
                            dataTempBits[i] = true;
                    }
                }
                else if (printItem.HalfCutMode == HalfCutMode.DashLine)
                {
                    // Dashes alternate four pixels on and four off, so each full byte is
                    // 128+64+32+16 = 240; solid rows use 255.
                    bool flag = true;
                    int mp = 0;
                    for (int i = offsetX; i < offsetX + r2width; i++)
                    {
                        if (flag)
                        {
                            if ((offsetX + r2width - i) > offsetYMax)
                                dataTempBits[i] = true;
                        }
                        mp++;
                        if (mp >= 4)
                        {
                            flag = !flag;
                            mp = 0;
                        }
                    }
                }
                // These rows do not advance PrintRowIndex, so half-cut positions ignore them.
                for (int i = 0; i < 3; i++)
                {
                    //添加命令和右边偏移量。
                    imageBytes.AddRange(CustomCommandBytes.PrintLine);
                    int bytesWidth = (int)Math.Ceiling(dataTempBits.Length / 8.0);
                    imageBytes.Add((byte)bytesWidth);

                    for (int j = 0; j < bytesWidth; j++)
                    {
                        int value = 0;
                        for (int k = 0; k < 8; k++)
                        {
                            int dataIndex = j * 8 + k;
                            if (dataIndex >= dataTempBits.Length)
                            {
                                break;
                            }
                            if (dataTempBits[dataIndex])
                            {
                                value += valueArr[k];
                            }
                        }
                        imageBytes.Add((byte)value);
                    }
                }
            }

        }
        protected override void ExecutePrintTask(PrintTask printTask)
        {
            // The task leaves the pending list and the printer is marked as printing before the
            // worker thread starts. Every exit inside the thread calls OnPrintTaskCompleted before
            // it leaves.
            PrintTaskList.Remove(printTask);
            printTask.State = PrintTaskState.Printing;
            State = PrinterState.Printing;

            _printTaskThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    TubeMarkingPrintTask tubeMarkingPrintTask = printTask as TubeMarkingPrintTask;

                    int printedCount = printTask.PrintedCount;

                    // The page index and total feed the page fields of the framed encoding.
                    this.CurrentPageIndex = printedCount;
                    this.TotalPageCount = tubeMarkingPrintTask.GetTotalPrintCount();

                    OnPrintTaskBegin(printTask);
                    // Device settings are sent before this first wait, so a printer that is not
                    // ready fails the task after the settings were written.
                    if (!WaitForPrinterReady(false, 60000))
                    {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        OnPrintTaskCompleted(printTask);
                        return;
                    }

                    //循环打印
                    printTask.PrintItem.IsAtTheStart = true;
                    // Paragraphs already printed RepeatCount times are skipped, so a resumed task
                    // continues where the counts left off. The first item written gets the leading
                    // line because IsAtTheStart is set just above.
                    foreach (ParagraphInfo paragraphInfo in printTask.PrintItem.Paragraphs)
                    {
                        if (printTask.State == PrintTaskState.Canceled || printTask.State == PrintTaskState.Fault)
                        {
                            OnPrintTaskCompleted(printTask);

                            return;
                        }

                        //获取打印项
                        if (paragraphInfo.PrintedCount >= paragraphInfo.RepeatCount) continue;
                        tubeMarkingPrintTask.SetCurrentParagraphIndex(paragraphInfo.ParagraphIndex);
                        // One image per paragraph, reused for each repeat and disposed after them.
                        printTask.PrintItem.Image = tubeMarkingPrintTask.GetParagraphImageHandler(paragraphInfo);
                        for (int i = paragraphInfo.PrintedCount; i < paragraphInfo.RepeatCount; i++)
                        {
                            if (printTask.State == PrintTaskState.Canceled || printTask.State == PrintTaskState.Fault)
                            {
                                OnPrintTaskCompleted(printTask);

                                return;
                            }

                            //获取打印数据
                            byte[] printData = GetPrintData(printTask.PrintItem);

                            // Cleared after the first item, so later items get only the trailing
                            // line.
                            printTask.PrintItem.IsAtTheStart = false;
                            //发送打印数据
                            UsbDevice.Write(printData);

                            //间隔时间
                            Thread.Sleep(PrintTimeSpan);

                            //等待打印完成
                            if (!WaitForPrinterReady(false, 60000))
                            {
                                // Each item waits for readiness before it counts as printed, so a
                                // fault leaves the counts at the last confirmed item.
                                printTask.PrinterError = GetLastError();
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);

                                return;
                            }

                            // printedCount and CurrentPageIndex count items across all paragraphs.
                            printedCount++;
                            paragraphInfo.PrintedCount++;
                            this.CurrentPageIndex = printedCount;

                            printTask.UpdateProgress(printedCount);
                        };

                        printTask.PrintItem.Image.Dispose();
                        printTask.PrintedCount++;
                    }

                    // The feed-out and final cut follow the last paragraph, before the task is
                    // marked as completed.
                    OnPrintTaskEnd(printTask);
                    printTask.State = PrintTaskState.Completed;
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                    // Any exception on the thread is reported as Offlined.
                    printTask.PrinterError = PrinterError.Offlined;
                    printTask.State = PrintTaskState.Fault;
                }

                OnPrintTaskCompleted(printTask);
            }));
            // A background thread, so it does not keep the process alive.
            _printTaskThread.IsBackground = true;
            _printTaskThread.Name = "打印线程";
            _printTaskThread.Start();
        }

        public override PrintTask CreatePrintTask(PrintItem printItem, int printCount)
        {
            // The task is bound to this printer and item; TotalPageCount is taken later from
            // GetTotalPrintCount.
            TubeMarkingPrintTask printTask = new TubeMarkingPrintTask();
            printTask.SelectedPrinter = this;
            printTask.PrintItem = printItem;

            return printTask;
        }
    }
}
