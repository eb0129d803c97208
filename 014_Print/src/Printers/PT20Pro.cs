/*
 * Drives a label printer over USB with a binary protocol. Page bitmaps are thresholded into 1-bit
 * rows, compressed with run-length coding and framed into print packets, and later pages are sent
 * as row diffs against the previous page. ExecutePrintTask runs each job on a background thread
 * that first starts a USBListener, whose received bytes are queued and cut into packets by
 * ParseCallbackData. Those packets set LastError and advance the task's printed-page progress, and
 * the print thread polls both to decide when to stop, fail or finish. The parser keeps its partial
 * packet in a field between USB reads, so _currentPack is reset at the start of each job.
 */
using Print.PrintCmds;
using Print.Printers.Categorys;
using Print.Series;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using USB;
using Utils;

namespace Print.Printers
{
    public class PT20Pro : USBPrinter
    {
        //小于这个值 认为是黑色
        private int PrintColorFlag = 150;
        /// <summary>
        /// Created anew for each print job in ExecutePrintTask and stopped on that thread's exit
        /// paths.
        /// </summary>
        protected USBListener _usbListener;
        /// <summary>
        /// Packet being assembled by ParseCallbackData; null means the parser is waiting for a 0x0A
        /// start byte. It persists across callbacks so a packet split over several USB reads is
        /// reassembled.
        /// </summary>
        protected NorlenexCmdDataPack _currentPack;
        /// <summary>
        /// Bytes received from the listener and not yet parsed; filled and drained in
        /// UsbListener_DataCallback.
        /// </summary>
        protected Queue<byte> dataQueue = new Queue<byte>();
        /// <summary>
        /// A packet announcing a length above this is dropped as soon as its two length bytes
        /// arrive.
        /// </summary>
        protected int MaxPackLength = 128;
        /// <summary>
        /// The completion check in ParseCallbackData does not run until this many bytes of a packet
        /// are in.
        /// </summary>
        protected int MinPackLength = 5;
        public PT20Pro(string vPath)
            : base(vPath)
        {
            SeriesType = PrinterSeriesType.Q20Series;
        }
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IconPath = "pack://application:,,,/Print;component/Images/PT20.png";
            MaxPrintWidth = 50;
        }

        /// <summary>
        /// Unset and any unlisted value send nothing; every other value writes the matching ESC
        /// paper-type command.
        /// </summary>
        public override void SetPaperType(PaperGapType paperType)
        {
            byte[] bytes = null;
            switch (paperType)
            {
                case PaperGapType.None:
                    bytes = ESCCommandBytes.SetPaperType_Continuous;
                    break;
                case PaperGapType.Hole:
                    bytes = ESCCommandBytes.SetPaperType_Hole;
                    break;
                case PaperGapType.Gap:
                    bytes = ESCCommandBytes.SetPaperType_Gap;
                    break;
                case PaperGapType.Black:
                    bytes = ESCCommandBytes.SetPaperType_Black;
                    break;
                case PaperGapType.Unset:
                    break;
                default:
                    break;
            }
            if (bytes != null)
            {
                UsbDevice.WriteAndRead(bytes, 100);
            }
        }
        public override void SetPrintDensity(int density)
        {
            byte[] bytes = ESCCommandBytes.SetPrintDensity;
            // The last byte of the command carries density - 1, so density 3 is sent as 2.
            bytes[bytes.Length - 1] = (byte)(density- 1);
            UsbDevice.WriteAndRead(bytes, 100);
        }

        public override void SetPrintSpeed(int speed)
        {
            byte[] bytes = ESCCommandBytes.SetPrintSpeed;
            // Same scheme as density: speed 4 is sent as 3 in the last byte.
            bytes[bytes.Length - 1] = (byte)(speed- 1);
            UsbDevice.WriteAndRead(bytes, 100);
        }

        /// <summary>
        /// Undoes alpha scaling before thresholding: each channel is multiplied by 255 / A and the
        /// pixel is black if any channel then falls below PrintColorFlag. With A = 255 and R = 100
        /// the pixel is black; with A = 128 and R = 100 the scaled red is about 199, so the pixel
        /// is black only if G or B scales below 150. Fully transparent pixels are never black.
        /// </summary>
        private bool IsBlack(Color color)
        {
            if (color.A > 0)
            {
                double gScale = 255.0 / color.A;
                return color.R * gScale < PrintColorFlag || color.G * gScale < PrintColorFlag || color.B * gScale < PrintColorFlag;
            }
            return false;
        }
        /// <summary>
        /// Byte-by-byte equality; a null on either side counts as different, so the first row in
        /// GetPrintData always starts a new row block.
        /// </summary>
        public bool IsSameRow(byte[] row1, byte[] row2)
        {
            if (row1 == null || row2 == null)
                return false;
            if (row1.Length != row2.Length)
                return false;
            for (int i = 0; i < row1.Length; i++)
            {
                if (row1[i] != row2[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Bytes per printed row, 48 bytes being 384 dots; it caps the packed image width and is
        /// the size limit for a compressed row in GetChangePrintData.
        /// </summary>
        public virtual int GetMaxRowDataWidth() { return 48; }
        /// <summary>
        /// Images taller than this many rows are sent one copy at a time instead of as one packet
        /// with a repeat count.
        /// </summary>
        public virtual int GetMaxBufferRowCount() { return 960; }

        /// <summary>
        /// Static, so task IDs continue across all PT20Pro instances in the process.
        /// </summary>
        private static int taskID = -1;
        private static Random _random = new Random();
        /// <summary>
        /// The first call picks a random start in 0..65535; each later call adds one and wraps at
        /// 65536, so 65535 is followed by 0. Packets write the ID low byte first.
        /// </summary>
        public int GetTaskID()
        {
            if (taskID == -1)
            {
                taskID = _random.Next(0, 256 * 256);
            }
            else
            {
                taskID++;
                taskID %= 256 * 256;
            }
            return taskID;
        }

        /// <summary>
        /// Encodes a row as runs: a literal run is a count byte 1..127 followed by that many raw
        /// bytes, a repeat run is 0x80 | count followed by the repeated byte, and a 0 byte ends the
        /// row. For example 5,5,5,7 becomes 0x83,5 then 1,7 then 0, and 1,2,2 becomes 1,1 then
        /// 0x82,2 then 0. rowData must hold at least one byte because rowData[0] is read first.
        /// </summary>
        public byte[] RleRow(byte[] rowData)
        {
            List<byte> data = new List<byte>();
            byte last = rowData[0];
            // currentRepeatCount counts equal bytes ending at the current position;
            // beginRepeatCount counts bytes pending in the literal run that starts at sourcePre.
            int currentRepeatCount = 0;
            int beginRepeatCount = 0;
            byte curr = 0;
            int sourcePre = 0;
            int sourcePos = 0;
            for (int i = 0; i < rowData.Length; i++)
            {
                curr = rowData[i];
                // Both counters at zero means the previous run was just flushed, so this byte
                // opens a new run. A row of one byte returns here as a literal run of one.
                if (beginRepeatCount == 0 && currentRepeatCount == 0)
                {
                    beginRepeatCount = 1;
                    currentRepeatCount = 1;
                    if (i == rowData.Length - 1)
                    {
                        data.Add((byte)beginRepeatCount);
                        data.Add(curr);
                        return data.ToArray();
                    }
                    sourcePre = i;
                    last = curr;
                    continue;
                }
                if (curr == last)
                {
                    // A repeat begins, so the pending literal is flushed minus its last byte,
                    // which is the first byte of the repeat; in 1,2,2 the literal count drops from
                    // 2 to 1 and only the 1 is written.
                    if (beginRepeatCount >= 2)
                    {
                        beginRepeatCount--;
                        data.Add((byte)beginRepeatCount);
                        for (int j = 0; j < beginRepeatCount; j++)
                        {
                            data.Add(rowData[j + sourcePre]);
                        }
                    }
                    beginRepeatCount = 0;
                    currentRepeatCount++;
                    // Runs are cut at 127 so that 0x80 | count still fits a byte (127 gives 0xFF),
                    // and a run is also flushed when the row ends.
                    if (currentRepeatCount >= 127 || i >= rowData.Length - 1)
                    {
                        data.Add((byte)(128 | currentRepeatCount));
                        data.Add(curr);
                        currentRepeatCount = 0;
                        beginRepeatCount = 0;
                    }
                }
                else
                {
                    // A repeat of two or more ends here and is written; the literal run then
                    // restarts at the current byte.
                    if (currentRepeatCount >= 2)
                    {
                        data.Add((byte)(128 | currentRepeatCount));
                        data.Add(last);
                        sourcePre = i;
                    }
                    currentRepeatCount = 1;
                    beginRepeatCount++;
                    // A literal run is flushed at 127 bytes or at the end of the row; clearing
                    // both counters makes the next byte open a fresh run.
                    if (beginRepeatCount >= 127 || i >= rowData.Length - 1)
                    {
                        currentRepeatCount = 0;
                        data.Add((byte)beginRepeatCount);
                        for (int j = 0; j < beginRepeatCount; j++)
                        {
                            data.Add(rowData[j + sourcePre]);
                        }
                        beginRepeatCount = 0;
                    }
                }
                last = curr;
            }
            // Zero terminates the encoded row.
            data.Add(0);
            return data.ToArray();
        }
        /// <summary>
        /// Clears LastError, sends the state query and polls every 10 ms until
        /// OnPrinterStateChanged sets LastError from a reply or about timeOut milliseconds of sleep
        /// have passed. Only a reply that maps to NoError gives true; a timeout or any reported
        /// error gives false. The listener must already be running, or no reply can arrive.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            LastError = null;
            UsbDevice.Write(NorlenexPrintCmdBytes.GetPrinterState, 1000);
            int times = 0;
            while (!LastError.HasValue && times < timeOut)
            {
                Thread.Sleep(10);
                times += 10;
            }
            return LastError.HasValue && LastError.Value == PrinterError.NoError;
        }
        
        /// <summary>
        /// Builds an incremental packet: 0x82, task ID, number of changed rows and repeat count,
        /// each as two little-endian bytes, then one block per changed row and a closing 0x85.
        /// Counts above 65535 do not fit these two bytes.
        /// </summary>
        public byte[] GetChangePrintData(List<DifferentRowInfo> differentRows, int repeatCount)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0x82);
            int taskID = GetTaskID();
            bytes.Add((byte)(taskID % 256));
            bytes.Add((byte)(taskID / 256));
            bytes.Add((byte)(differentRows.Count % 256));
            bytes.Add((byte)(differentRows.Count / 256));
            bytes.Add((byte)(repeatCount % 256));
            bytes.Add((byte)(repeatCount / 256));

            foreach (var row in differentRows)
            {
                byte[] rleRowData = RleRow(row.Data);
                // A row whose RLE form plus 4 exceeds 48 bytes goes out as an uncompressed 0x83
                // block; a 45-byte RLE result gives 49 and is not used, while 44 gives 48 and is
                // sent as a compressed 0x84 block with the row index and the start index of the
                // change.
                if (rleRowData.Length + 4 > GetMaxRowDataWidth())
                {
                    //不进行rle压缩
                    //0x83 0x + 2byte length + 2bytes no + totalRowData 
                    int length = row.Data.Length + 4;
                    bytes.Add(0x83);
                    bytes.Add((byte)(length % 256));
                    bytes.Add((byte)(length / 256));
                    bytes.Add((byte)(row.RowIndex % 256));
                    bytes.Add((byte)(row.RowIndex / 256));
                    bytes.AddRange(row.NewRow);
                }
                else
                {
                    //rle压缩
                    //0x84 0x + 2byte length + 2bytes no + 2byte index + rleRowData 
                    int length = rleRowData.Length + 6;
                    bytes.Add(0x84);
                    bytes.Add((byte)(length % 256));
                    bytes.Add((byte)(length / 256));
                    bytes.Add((byte)(row.RowIndex % 256));
                    bytes.Add((byte)(row.RowIndex / 256));
                    bytes.Add((byte)(row.DifferentStartIndex % 256));
                    bytes.Add((byte)(row.DifferentStartIndex / 256));
                    bytes.AddRange(rleRowData);
                }
            }
            bytes.Add(0x85);
            return bytes.ToArray();
        }
        /// <summary>
        /// Builds a full image packet: 0x80, task ID, a flag byte from isChangePrint, then width in
        /// bytes, row count and repeat count as little-endian pairs. Each row follows as 0x18 plus
        /// its RLE form, and a run of rows equal to the previous one is replaced by 0x81 and a
        /// two-byte count. For rows A,A,A,B the output is 0x18 RLE(A), 0x81 2 0, 0x18 RLE(B).
        /// </summary>
        public byte[] GetPrintData(PrintImageInfo image, bool isChangePrint, int repeatCount)
        {
            List<byte> bytes = new List<byte>();
            int width = image.Width;
            int rowCount = image.Height;
            bytes.Add(0x80);
            int taskID = GetTaskID();
            bytes.Add((byte)(taskID % 256));
            bytes.Add((byte)(taskID / 256));
            if (isChangePrint)
            {
                bytes.Add(0x01);
            }
            else
            {
                bytes.Add(0x00);
            }
            bytes.Add((byte)(width % 256));
            bytes.Add((byte)(width / 256));
            bytes.Add((byte)(rowCount % 256));
            bytes.Add((byte)(rowCount / 256));
            bytes.Add((byte)(repeatCount % 256));
            bytes.Add((byte)(repeatCount / 256));
            byte[] lastRowData = null;
            int continuousRow = 0;
            for (int i = 0; i < rowCount; i++)
            {
                byte[] rowData = image.Data[i];
                if (IsSameRow(lastRowData, rowData))
                {
                    continuousRow++;
                    // If the image ends inside a run of equal rows, the pending count is written
                    // now because no later row will flush it.
                    if (i == rowCount - 1)
                    {
                        bytes.Add(0x81);
                        bytes.Add((byte)(continuousRow % 256));
                        bytes.Add((byte)(continuousRow / 256));
                    }
                    continue;
                }
                if (continuousRow > 0)
                {
                    bytes.Add(0x81);
                    bytes.Add((byte)(continuousRow % 256));
                    bytes.Add((byte)(continuousRow / 256));
                    continuousRow = 0;
                }
                byte[] rleRowData = RleRow(rowData);
                bytes.Add(0x18);
                bytes.AddRange(rleRowData);
                // Only written rows update lastRowData; during a run of repeats it equals them, so
                // the comparison is still against the previous row.
                lastRowData = rowData;
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Packs the image into 1 bit per pixel, most significant bit first, setting a bit when
        /// IsBlack holds. The row width in bytes is ceil(Width / 8) capped at 48, so a 20-pixel
        /// image gives 3 bytes whose last 4 bits stay 0, and pixels past 384 are dropped.
        /// </summary>
        public PrintImageInfo GetPrintImageInfo(IImage image)
        {
            int wireWidth = (int)Math.Ceiling(image.Width / 8.0);
            int maxRowDataWidth = GetMaxRowDataWidth();
            wireWidth = Math.Min(wireWidth, maxRowDataWidth);
            PrintImageInfo result = new PrintImageInfo(wireWidth, image.Height);
            for (int i = 0; i < image.Height; i++)
            {
                byte[] rowData = result.Data[i];
                for (int j = 0; j < wireWidth; j++)
                {
                    int iByte = 0;
                    for (int wi = 0; wi < 8; wi++)
                    {
                        int width = j * 8 + wi;
                        if (width >= image.Width)
                            break;
                        Color color = image.GetColor(width, i);
                        if (IsBlack(color))
                        {
                            // Bit 7 - wi, so pixel wi = 0 sets 0x80 and wi = 7 sets 0x01.
                            iByte += (int)Math.Pow(2, 7 - wi);
                        }
                    }
                    rowData[j] = (byte)iByte;
                }
            }
            return result;
        }
        /// <summary>
        /// Sends the cancel command and disposes the page image; failures of either are only
        /// logged, so the current task and the whole queue are still cleared.
        /// </summary>
        protected override void OnPrintTaskCancel(PrintTask printTask)
        {
            base.OnPrintTaskCancel(printTask);
            try
            {
                Send(NorlenexPrintCmdBytes.CancelPrintTask);

                if (printTask.PrintItem.Image != null) printTask.PrintItem.Image.Dispose();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            if (CurrentPrintTask == printTask)
            {
                CurrentPrintTask = null;
            }
            PrintTaskList.Clear();
        }
        /// <summary>
        /// Runs the job on a background thread. The listener is started before WaitForPrinterReady
        /// because the state reply arrives through it. Each page is rendered, packed and sent,
        /// followed by a gap feed or, after the last page, a full cut. The thread then waits until
        /// progress callbacks bring PrintedPageCount to TotalPageCount, and LastError and the task
        /// state are checked between steps so a cancel, fault or printer error ends it early.
        /// </summary>
        protected override void ExecutePrintTask(PrintTask printTask)
        {
            // The task leaves the queue as soon as it starts.
            PrintTaskList.Remove(printTask);
            printTask.State = PrintTaskState.Printing;
            State = PrinterState.Printing;
            _printTaskThread = new System.Threading.Thread(() =>
            {
                try
                {
                    int printedCount = printTask.PrintedCount;
                    OnPrintTaskBegin(printTask);
                    // Drops any partial packet left from an earlier job so the parser starts
                    // fresh.
                    _currentPack = null;
                    _usbListener = new USBListener(VPath);
                    _usbListener.DataCallback += UsbListener_DataCallback;
                    _usbListener.Start();
                    // A failed or unanswered state query faults the task before anything is
                    // printed.
                    if (!WaitForPrinterReady())
                    {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        _usbListener.Stop();
                        OnPrintTaskCompleted(printTask);
                        return;
                    }

                    int startPageNumber = 1;
                    int endPageNumber = 1;
                    bool isMultipartPrint = false;
                    if (printTask.PrintItem.StartPageNumber.HasValue && printTask.PrintItem.EndPageNumber.HasValue)
                    {
                        startPageNumber = printTask.PrintItem.StartPageNumber.Value;
                        endPageNumber = printTask.PrintItem.EndPageNumber.Value;
                        isMultipartPrint = startPageNumber != endPageNumber;
                        // When resuming mid-range, copies done on earlier pages are counted too:
                        // PrintCount 3, start page 2, current page 4 and PrintedCount 1 give 3 * 2
                        // + 1 = 7.
                        printedCount = printTask.PrintCount * (printTask.CurrentPageNumber - startPageNumber) + printTask.PrintedCount;
                    }

                    // Copies times pages, with at least one copy per page; PrintCount 3 over pages
                    // 2 to 4 gives 9.
                    int totalPageCount = Math.Max(printTask.PrintCount, 1) * (endPageNumber - startPageNumber + 1);
                    TotalPageCount = totalPageCount;
                    PrintImageInfo currentImageInfo = null;
                    Send(NorlenexPrintCmdBytes.ClearBuffer);

                    printTask.UpdateProgress(printedCount);
                    for (int page = printTask.CurrentPageNumber; page <= endPageNumber; page++)
                    {
                        printTask.CurrentPageNumber = page;
                        printTask.PrintItem.Image = printTask.GetBitmap(page);
                        // Copies still owed for this page; PrintedCount is reset to 0 after each
                        // page, so later pages print the full PrintCount.
                        int otherPartCount = printTask.PrintCount - printTask.PrintedCount;
                        PrintItem actualPrintItem = GetActualPrintItem(printTask.PrintItem);
                        PrintImageInfo imageInfo = GetPrintImageInfo(actualPrintItem.Image);

                        // Tall images are sent once per copy with a repeat count of 1, each copy
                        // followed by its own gap feed or cut.
                        if (imageInfo.Height > GetMaxBufferRowCount())
                        {
                            //大包数据 按  以次打印一份
                            byte[] printData = GetPrintData(imageInfo, isMultipartPrint, 1);
                            for (int i = 0; i < otherPartCount; i++)
                            {
                                // Errors and state changes are checked before every copy, so a
                                // cancel or printer fault stops the remaining copies.
                                if (LastError.HasValue && LastError.Value != 0)
                                {
                                    printTask.PrinterError = GetLastError();
                                    printTask.State = PrintTaskState.Fault;
                                    _usbListener.Stop();
                                    OnPrintTaskCompleted(printTask);
                                    return;
                                }
                                if (printTask.State == PrintTaskState.Fault)
                                {
                                    OnPrintTaskCompleted(printTask);
                                    _usbListener.Stop();
                                    return;
                                }
                                if (printTask.State == PrintTaskState.Canceled)
                                {
                                    OnPrintTaskCancel(printTask);
                                    _usbListener.Stop();
                                    return;
                                }
                                Send(printData);
                                // Only the last copy of the last page gets a full cut; every other
                                // copy ends with a gap feed.
                                if (page == endPageNumber && i == otherPartCount - 1)
                                    Send(NorlenexPrintCmdBytes.GoToFullCut);
                                else
                                    Send(NorlenexPrintCmdBytes.GoToGap);
                            }
                        }
                        else
                        {
                            if (LastError.HasValue && LastError.Value != 0)
                            {
                                printTask.PrinterError = GetLastError();
                                printTask.State = PrintTaskState.Fault;
                                _usbListener.Stop();
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            if (printTask.State == PrintTaskState.Fault)
                            {
                                OnPrintTaskCompleted(printTask);
                                _usbListener.Stop();
                                return;
                            }
                            if (printTask.State == PrintTaskState.Canceled)
                            {
                                OnPrintTaskCancel(printTask);
                                _usbListener.Stop();
                                return;
                            }
                            // After the first page, only the rows that differ from the previous
                            // page's image are sent, with the owed copy count as the repeat count.
                            if (currentImageInfo != null)
                            {
                                //非第一包 增量更新
                                List<DifferentRowInfo> differentRows = PrintImageInfo.GetDifferentRows(currentImageInfo, imageInfo);
                                byte[] changePrintData = GetChangePrintData(differentRows, otherPartCount);
                                Send(changePrintData);
                            }
                            else
                            {
                                //第一包或者只有很少
                                byte[] printData = GetPrintData(imageInfo, isMultipartPrint, otherPartCount);
                                Send(printData);
                            }
                            if (page == endPageNumber)
                                Send(NorlenexPrintCmdBytes.GoToFullCut);
                            else
                                Send(NorlenexPrintCmdBytes.GoToGap);
                        }
                        // Errors reported while the page was being sent fault the task before the
                        // page counts as done.
                        if (LastError.HasValue && LastError.Value != 0)
                        {
                            printTask.PrinterError = GetLastError();
                            printTask.State = PrintTaskState.Fault;
                            _usbListener.Stop();
                            OnPrintTaskCompleted(printTask);
                            return;
                        }
                        // Kept as the baseline for the next page's row diff.
                        currentImageInfo = imageInfo;
                        printTask.PrintedCount = 0;
                        // The page loop starts at CurrentPageNumber, so advancing it records which
                        // page comes next.
                        printTask.CurrentPageNumber++;
                        printTask.UpdatePageNumber(printTask.CurrentPageNumber);
                    }
                    if (LastError.HasValue && LastError.Value != 0)
                    {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        _usbListener.Stop();
                        OnPrintTaskCompleted(printTask);
                        return;
                    }
                    //获取错误信息 
                    while (printTask.PrintedPageCount < TotalPageCount && printTask.State != PrintTaskState.Canceled && !(LastError.HasValue && LastError.Value != 0))
                    {
                        Thread.Sleep(10);
                    }
                    if (LastError.HasValue && LastError.Value != 0)
                    {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        _usbListener.Stop();
                        OnPrintTaskCompleted(printTask);
                        return;
                    }
                    if (printTask.State == PrintTaskState.Fault)
                    {
                        OnPrintTaskCompleted(printTask);
                        _usbListener.Stop();
                        return;
                    }
                    if (printTask.State == PrintTaskState.Canceled)
                    {
                        OnPrintTaskCancel(printTask);
                        _usbListener.Stop();
                        return;
                    }
                    _usbListener.Stop();
                    // On success the printer buffer is cleared again after the listener is
                    // stopped.
                    if (printTask.State != PrintTaskState.Canceled)
                    {
                        printTask.State = PrintTaskState.Completed;
                        Send(NorlenexPrintCmdBytes.ClearBuffer);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception marks the task as faulted with PrinterError.Offlined.
                    LogUtil.Log(ex);
                    printTask.PrinterError = PrinterError.Offlined;
                    _usbListener.Stop();
                    printTask.State = PrintTaskState.Fault;
                }
                // Reached after success or an exception; the early returns above call
                // OnPrintTaskCompleted or OnPrintTaskCancel themselves.
                OnPrintTaskCompleted(printTask);
            });
            // A background thread does not keep the process alive.
            _printTaskThread.IsBackground = true;
            _printTaskThread.Name = "打印线程";
            _printTaskThread.Start();
        }
        /// <summary>
        /// Each progress packet passes PrintedPageCount + 1 to UpdateProgress; the wait loop in
        /// ExecutePrintTask compares PrintedPageCount with TotalPageCount.
        /// </summary>
        protected virtual void OnPrintProgressChanged(NorlenexCmdDataPack dataPack)
        {
            LogUtil.Info("PrintedCount +1");
            CurrentPrintTask.UpdateProgress(CurrentPrintTask.PrintedPageCount + 1);
        }
        /// <summary>
        /// Frames packets from the byte queue: a packet starts with 0x0A, bytes 1 and 2 give its
        /// length little-endian, and it is complete when Length + 1 bytes are in. For 0A 05 00 the
        /// packet ends after 6 bytes. Bytes outside a packet are skipped until the next 0x0A, and
        /// byte 3 of a valid packet selects the callback.
        /// </summary>
        protected virtual void ParseCallbackData()
        {
            while (dataQueue.Count > 0)
            {
                byte data = dataQueue.Dequeue();
                if (_currentPack == null)
                {
                    if (data == 0x0a)
                    {
                        _currentPack = new NorlenexCmdDataPack();
                        _currentPack.Data.Add(data);
                        _currentPack.ReceivedLength++;
                    }
                }
                else
                {
                    _currentPack.Data.Add(data);
                    _currentPack.ReceivedLength++;
                    if (_currentPack.ReceivedLength == 3)
                    {
                        _currentPack.Length = _currentPack.Data[1] + _currentPack.Data[2] * 256;
                        if (_currentPack.Length > MaxPackLength)
                        {
                            // Dropping the pack makes the parser search for the next 0x0A.
                            _currentPack = null;
                        }
                    }
                    else if (_currentPack.ReceivedLength >= MinPackLength)
                    {
                        if (_currentPack.Length + 1 == _currentPack.ReceivedLength)
                        {
                            // Invalid packets are logged and discarded; either way the parser goes
                            // back to waiting for a start byte.
                            if (NorlenexCmdDataPack.IsValidData(_currentPack.Data))
                            {
                                _currentPack.CallbackCmd = (NorlenexCallbackCmd)_currentPack.Data[3];
                                OnPrinterCallback(_currentPack);
                            }
                            else
                            {
                                LogUtil.Info("invalid data");
                            }
                            _currentPack = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps device error codes to the shared PrinterError set; the paper, gap, hole and
        /// black-mark detection failures all become OutOfPaper, and PrintHeadMismatch or any
        /// unlisted code becomes UnknowError.
        /// </summary>
        protected PrinterError GetError(NorlenexPrinterError norlenexPrinterError)
        {
            switch (norlenexPrinterError)
            {
                case NorlenexPrinterError.None:
                    return PrinterError.NoError;
                case NorlenexPrinterError.PrintHeadOverHeat:
                    return PrinterError.Overheated;
                case NorlenexPrinterError.PrintHeadUnlocked:
                    return PrinterError.PrinterHeaderUnLocked;
                case NorlenexPrinterError.PrintHeadMismatch:
                    break;
                case NorlenexPrinterError.PaperRunOut:
                    return PrinterError.OutOfPaper;
                case NorlenexPrinterError.PaperUnDetected:
                    return PrinterError.OutOfPaper;
                case NorlenexPrinterError.PaperUnidentified:
                    return PrinterError.OutOfPaper;
                case NorlenexPrinterError.GapUnDetected:
                    return PrinterError.OutOfPaper;
                case NorlenexPrinterError.HoleUnDetected:
                    return PrinterError.OutOfPaper;
                case NorlenexPrinterError.BlackMarkUnDetected:
                    return PrinterError.OutOfPaper;
                case NorlenexPrinterError.CarbonRibbonRunOut:
                    return PrinterError.OutOfCarbonRibbon;
                case NorlenexPrinterError.CarbonRibbonUnidentified:
                    return PrinterError.UnidentifiedCarbonRibbon;
                case NorlenexPrinterError.RotorLocked:
                    return PrinterError.LockedRotor;
                case NorlenexPrinterError.LidOpened:
                    return PrinterError.LidOpened;
                case NorlenexPrinterError.CutFailed:
                    return PrinterError.CutFailed;
                case NorlenexPrinterError.BatteryLowLevel:
                    return PrinterError.PowerIsTooLow;
                case NorlenexPrinterError.BatteryOverHeat:
                    return PrinterError.Overheated;
                case NorlenexPrinterError.RFIDWriteFailed:
                    return PrinterError.RFIDWriteFailed;
                case NorlenexPrinterError.RFIDReadFailed:
                    return PrinterError.RFIDReadFailed;
                case NorlenexPrinterError.PrintTaskAborted:
                    return PrinterError.PrintCanceled;
                case NorlenexPrinterError.Unknown:
                    return PrinterError.UnknowError;
            }
            return PrinterError.UnknowError;
        }
        protected virtual void OnPrinterStateChanged(NorlenexCmdDataPack dataPack)
        {
            // Error codes start at byte 4 and fill the rest of the packet, so Length 5 carries one
            // code.
            int len = dataPack.Length - 4;
            List<NorlenexPrinterError> errors = new List<NorlenexPrinterError>();
            for (int i = 0; i < len; i++)
            {
                errors.Add((NorlenexPrinterError)dataPack.Data[i + 4]);
            }
            if (errors.Count > 0)
            {
                // Only the first code decides LastError; a packet with no codes leaves LastError
                // unchanged, which keeps WaitForPrinterReady polling.
                if (errors.Count == 1 && errors.First() == NorlenexPrinterError.None)
                {
                    LastError = PrinterError.NoError;
                }
                else
                {
                    LastError = GetError(errors.First());
                }
            }
        }
        /// <summary>
        /// Callbacks other than progress and state are ignored.
        /// </summary>
        protected virtual void OnPrinterCallback(NorlenexCmdDataPack dataPack)
        {
            switch (dataPack.CallbackCmd)
            {
                case NorlenexCallbackCmd.PrintProgressChanged:
                    OnPrintProgressChanged(dataPack);
                    break;
                case NorlenexCallbackCmd.PrinterStateChanged:
                    OnPrinterStateChanged(dataPack);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Runs on the listener's callback; bytes are queued first so a packet split across reads
        /// is completed by later calls.
        /// </summary>
        private void UsbListener_DataCallback(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                dataQueue.Enqueue(data[i]);
            }
            ParseCallbackData();
        }
    }
}
