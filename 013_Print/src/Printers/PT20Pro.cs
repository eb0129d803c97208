/*
 * Drives a USB label printer by turning each page image into 1-bit rows, packing them into
 * run-length-encoded command frames, sending them, and counting printed pages from the packets the
 * printer sends back. ExecutePrintTask starts a background thread that checks readiness with
 * WaitForPrinterReady, hooks the USB data callback and starts reading, then hands page building to
 * a thread from UIAction.STAAsync. Incoming bytes collect in dataQueue; ParseCallbackData cuts
 * them into packs, and OnPrinterCallback routes each pack to the progress, state or RFID handler.
 * Progress packs raise curCount and set autoResetEvent, which releases the sender waiting after
 * each frame. The monitor loop ends the task once curCount reaches TotalPageCount. DoSomething,
 * OnPrintTaskCompleted, OnPrintTaskEnd and OnPrintTaskCancel each reset the shared counters,
 * queues and the fill thread before the next run.
 */
using DeepCopy;
using Print.PrintCmds;
using Print.Printers.Categorys;
using Print.Series;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using Utils;

namespace Print.Printers
{
    /// <summary>
    /// The virtual hooks CheckHardVersion, MaxRowDataWidth, MaxBufferRowCount,
    /// OnPrintProgressChanged and OnPrinterStateChanged let a subclass change the hardware limits
    /// and packet handling without touching the send logic.
    /// </summary>
    public class PT20Pro : USBPrinter
    {
        /// <summary>
        /// Signalled by OnPrintProgressChanged when a progress pack arrives for a current task.
        /// Each send step waits on it for up to 5000 ms (50 ms on the non-change path) and, on
        /// timeout, advances curCount itself. OnPrintTaskCancel resets it so that an old signal
        /// cannot release the next wait.
        /// </summary>
        private AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds the page-building thread of a change print so that CloseChangePrintThread can
        /// abort it before a new run starts or when a task finishes or faults.
        /// </summary>
        Thread fillDataThread = null;
        /// <summary>
        /// Loop condition of the polling thread that ReadingDeviceState starts; the thread checks
        /// it once per 1.5 s cycle.
        /// </summary>
        private bool canReadDeviceState = false;
        /// <summary>
        /// Chunk size used by ProcessPrintData(byte[]); a 150-byte frame goes out as 64, 64 and 22
        /// bytes.
        /// </summary>
        private const int BufferLen = 64;
        #region 
        /// <summary>
        /// Threshold per colour channel, 0–255, used by IsBlack after alpha is divided out; a
        /// channel below 150 makes the pixel print.
        /// </summary>
        private int PrintColorFlag = 150;
        #endregion

        /// <summary>
        /// Set once by OnPrintTaskCompleted and not cleared anywhere in this class.
        /// </summary>
        private bool isAlready = false;
        /// <summary>
        /// Keeps the cancel command to one send per ExecutePrintTask run; ExecutePrintTask clears
        /// it and OnPrintTaskCancel sets it after sending.
        /// </summary>
        private bool isAlreadyCancel = false;
        private bool isEnding = false;
        /// <summary>
        /// Cleared by WaitForPrinterReady after each successful state read.
        /// </summary>
        private bool isProcessing = false;
        /// <summary>
        /// Set by ContinueTask so that the next change-print run works out its starting page from
        /// curCount instead of using the stored page number; completion and cancel clear it.
        /// </summary>
        private bool isContinue = false;
        /// <summary>
        /// Bitmap of the previous page sent on the change-print path, used as the base for the 0x82
        /// diff frame; null forces the next page to go out as a full 0x80 frame.
        /// </summary>
        PrintImageInfo lastImageInfo = null;
        /// <summary>
        /// Frames waiting for ProcessPrintData(PrintTask), which takes them in FIFO order; every
        /// start, reset and cancel empties it.
        /// </summary>
        Queue<byte[]> pageDatas = new Queue<byte[]>();
        /// <summary>
        /// While true, the change-print branch of ExecutePrintTask starts a new page-building
        /// thread; every reset path sets it back to true.
        /// </summary>
        private bool needFillData = true;
        private bool hasBeenSend = false;
        /// <summary>
        /// Packet being assembled by ParseCallbackData; null means the parser is waiting for the
        /// start byte 10. Starting or stopping listening clears it so that a half-received packet
        /// is dropped.
        /// </summary>
        protected NorlenexCmdDataPack _currentPack;
        private readonly object sendDataLock = new object();

        /// <summary>
        /// Pages the printer has reported as done, one per progress pack, plus the fallback raises
        /// made after wait timeouts. The monitor loop in ExecutePrintTask compares it with
        /// TotalPageCount to finish the task.
        /// </summary>
        private int curCount = 0;
        /// <summary>
        /// 接收发送数据队列
        /// </summary>
        protected Queue<byte> dataQueue = new Queue<byte>();
        /// <summary>
        /// 按包处理包的长度
        /// </summary>
        protected int MaxPackLength = 128;
        /// <summary>
        /// ParseCallbackData only tests a packet for completion once it holds at least this many
        /// bytes, and drops any packet whose declared length exceeds MaxPackLength.
        /// </summary>
        protected int MinPackLength = 5;

        /// <summary>
        /// CheckHardVersion is virtual and runs here, so a subclass override executes before that
        /// subclass's own constructor body has run. With RFID enabled, the constructor blocks on
        /// the synchronous tag query in OnSendRFIDQueryData.
        /// </summary>
        public PT20Pro(string vPath)
            : base(vPath)
        {
            SeriesType = PrinterSeriesType.Q20Series;
            CheckHardVersion();
            if (IsRFIDEnabled)
            {
                OnSendRFIDQueryData();
            }
        }

        /// <summary>
        /// Sets the device icon and a maximum print width of 50 on top of the base defaults.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IconPath = "pack://application:,,,/Print;component/Images/PT20.png";
            MaxPrintWidth = 50;
        }

        /// <summary>
        /// Empty hook for subclasses to read the hardware version during construction.
        /// </summary>
        protected virtual void CheckHardVersion()
        {
        }

        /// <summary>
        /// Reports success without running a loop; incoming data reaches ParseCallbackData through
        /// UsbDevice_DataCallback and OnDataReceive instead.
        /// </summary>
        protected override void ProcessMessageLoop(out bool isSuccess)
        {
            isSuccess = true;
        }

        /// <summary>
        /// Asks the printer for its RFID tag. It makes one attempt plus up to 15 retries, with a 25
        /// ms pause between attempts and a 750 ms read wait on each. Only an 8-byte reply is
        /// accepted and stored as hex in RFIDNum; any other outcome, including a null UsbDevice,
        /// leaves RFIDNum unchanged.
        /// </summary>
        protected void OnSendRFIDQueryData()
        {
            byte[] receiveData = UsbDevice?.WriteAndRead(PrintCmdBytes.GetRFIDData, 750);
            int retryTimes = 0;
            while (retryTimes < 15 && receiveData == null)
            {
                System.Threading.Thread.Sleep(25);
                receiveData = UsbDevice?.WriteAndRead(PrintCmdBytes.GetRFIDData, 750);
                retryTimes++;
            }
            if (receiveData != null && receiveData.Length == 8)
            {
                LogUtil.Info("主动RFID数据:" + string.Join(" ", receiveData));
                RFIDNum = receiveData.ToHexString();
            }
        }

        /// <summary>
        /// Allows every task; this printer applies no pre-check here.
        /// </summary>
        protected override void CanExecutePrintTask(PrintTask printTask, out bool canExecute)
        {
            canExecute = true;
        }

        /// <summary>
        /// Starts a background thread that sends the 0x87 query every 1500 ms while
        /// canReadDeviceState is true. Because the flag is checked once per cycle, clearing it
        /// stops the thread after at most one more sleep.
        /// </summary>
        private void ReadingDeviceState()
        {
            Thread thread = new Thread(() =>
            {
                while (canReadDeviceState)
                {
                    Send(new byte[] { 0x87 });
                    Thread.Sleep(1500);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Listening stops only when the removed device is this one.
        /// </summary>
        public override void OnDeviceRemoved(string deviceID)
        {
            // Rebuilds this printer's device path from the removal ID by turning backslashes into
            // '#', adding the "\\?\" prefix and appending '#' plus the fixed interface GUID. For
            // example, "USB\A\B" becomes "\\?\USB#A#B#{28d78fad-…}". String.Equals(string)
            // compares ordinally and is case-sensitive, so the path must match exactly.
            if (VPath.Equals(String.Format("\\\\?\\{0}#{1}", deviceID.Replace("\\", "#"), "{28d78fad-5a12-11d1-ae5b-0000f803a8c2}")))
            {
                // Listening stops and the device is closed before the printer is marked offline.
                OnPrinterDeviceListenStop(false);
                IsOnline = false;
                // OnPrintTaskFault runs before OnPrintTaskCancel because it reads curCount to roll
                // back the printed count, and the cancel handler then sets curCount to zero.
                if (CurrentPrintTask != null)
                {
                    CurrentPrintTask.PrinterError = PrinterError.Offlined;
                    OnPrintTaskFault(CurrentPrintTask);
                    LogUtil.Info("OnDeviceRemoved----------OnPrintTaskCancel");
                    OnPrintTaskCancel(CurrentPrintTask);
                }
                else
                {
                    // With no task running, the removal is shown directly on the printer state and
                    // LastError.
                    State = PrinterState.Offline;
                    LastError = PrinterError.Offlined;
                }
            }
        }

        public override void OnDeviceInserted(string deviceID)
        {
            // Listening restarts after IsOnline is set, since OnPrinterDeviceListenStart returns
            // early while IsOnline is false.
            if (VPath.Equals(String.Format("\\\\?\\{0}#{1}", deviceID.Replace("\\", "#"), "{28d78fad-5a12-11d1-ae5b-0000f803a8c2}")))
            {
                IsOnline = true;
                OnPrinterDeviceListenStart();
                // With a task in progress, only the task's error is changed to OnLined; resuming
                // is left to ContinueTask. With no task, the cleared error is raised as a status
                // change.
                if (CurrentPrintTask != null)
                {
                    CurrentPrintTask.PrinterError = PrinterError.OnLined;
                }
                else
                {
                    LastError = PrinterError.NoError;
                    OnPrintStatusChanged(LastError);
                }
            }
        }


        /// <summary>
        /// Resets per-task state before a print: it aborts any fill thread, sets curCount to zero,
        /// clears change-print progress, and sends ClearBuffer so that data left in the printer is
        /// not mixed with the new job.
        /// </summary>
        protected override void DoSomething(PrintTask printTask)
        {
            CloseChangePrintThread();
            needFillData = true;
            isEnding = false;
            curCount = 0;
            printTask.ChangePrintDics.Clear();
            Send(NorlenexPrintCmdBytes.ClearBuffer);
        }
        /// <summary>
        /// Maps the gap type to its paper command. Unset and unknown values send nothing, and the
        /// printer's reply to the command is not read.
        /// </summary>
        public override void SetPaperType(PaperGapType paperType)
        {
            byte[] data = null;
            switch (paperType)
            {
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
                    break;
                default:
                    break;
            }
            if (data != null)
                UsbDevice.WriteAndRead(data, 100);
        }

        /// <summary>
        /// Writes density − 1 into the last byte of the command, so the value is 1-based; density 3
        /// sends 2. The byte array returned by ESCCommandBytes.SetPrintDensity is changed in place
        /// before it is sent.
        /// </summary>
        public override void SetPrintDensity(int density)
        {
            var data = ESCCommandBytes.SetPrintDensity;
            data[data.Length - 1] = (byte)(density - 1);
            UsbDevice.WriteAndRead(data, 100);
        }

        /// <summary>
        /// Same scheme as SetPrintDensity: speed − 1 goes into the last command byte, so speed 1
        /// sends 0.
        /// </summary>
        public override void SetPrintSpeed(int speed)
        {
            var data = ESCCommandBytes.SetPrintSpeed;
            data[data.Length - 1] = (byte)(speed - 1);
            UsbDevice.WriteAndRead(data, 100);
        }

        /// <summary>
        /// Divides each channel by the alpha fraction and then compares it with PrintColorFlag; the
        /// pixel is black when any channel is below the threshold. With A=255 and (200,100,200),
        /// G=100 is below 150, so it is black. With A=128 and (100,100,100), each channel scales to
        /// about 199, so it is white. A fully transparent pixel is always white.
        /// </summary>
        private bool IsBlack(System.Drawing.Color color)
        {
            if (color.A > 0)
            {
                var tmp = 255.0 / color.A;
                return ((color.R * tmp < PrintColorFlag) || (color.G * tmp < PrintColorFlag) || (color.B * tmp < PrintColorFlag));
            }
            return false;
        }

        /// <summary>
        /// Returns false when either row is null, so the first row of a page, compared against a
        /// null previous row, is never counted as a repeat.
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
        /// Bytes per row, where 48 bytes = 384 dots. GetPrintImageInfo cuts rows to this width, and
        /// GetChangePrintData uses it to choose between a full-row block and an RLE block.
        /// </summary>
        public virtual int MaxRowDataWidth
        {
            get { return 48; }
        }

        /// <summary>
        /// Row limit for one buffered page. Taller pages are sent one copy at a time, and a diff
        /// frame is only used while the diff rows plus the previous page's height stay within this
        /// limit.
        /// </summary>
        public virtual int MaxBufferRowCount
        {
            get { return 800; }
        }

        /// <summary>
        /// Static, so all instances share one sequence. The first call picks a random ID from 0 to
        /// 65535; each later call adds 1 and wraps modulo 65536, so 65535 is followed by 0. Every
        /// frame built by GetPrintData or GetChangePrintData uses a new ID.
        /// </summary>
        static int taskID = -1;
        static Random _random = new Random();
        public int GetTaskID()
        {
            if (taskID == -1)
            {
                taskID = _random.Next(0, 65536);
            }
            else
            {
                taskID++;
                taskID %= 65536;
            }
            return taskID;
        }

        /// <summary>
        /// Run-length encodes one row. A control byte with the high bit set means "repeat the next
        /// byte (control &amp; 0x7F) times"; otherwise the control byte is the count of literal
        /// bytes that follow. Both kinds of run are capped at 127, and a 0x00 byte ends the row.
        /// Example: A A A B C becomes 83 A 02 B C 00. The row must hold at least one byte, and a
        /// one-byte row returns 01 b without the 0x00 end byte.
        /// </summary>
        private byte[] RleRow(byte[] rowData)
        {
            var builder = new List<byte>();
            byte lastByte = rowData[0];
            int sameByteCount = 0;
            int differentByteCount = 0;
            byte nowByte = 0;
            // Index in rowData where the current run of literal bytes starts; the literal writes
            // copy from here.
            int lastIndex = 0;
            for (var i = 0; i < rowData.Length; i++)
            {
                nowByte = rowData[i];
                // Both counters are zero at the start and after a run has been flushed. The
                // current byte then opens a new run that could become either a literal run or a
                // repeat.
                if (differentByteCount == 0 && sameByteCount == 0)
                {
                    differentByteCount = 1;
                    sameByteCount = 1;
                    if (i == rowData.Length - 1)
                    {
                        builder.Add((byte)differentByteCount);
                        builder.Add(nowByte);
                        return builder.ToArray();
                    }
                    lastIndex = i;
                    lastByte = nowByte;
                    continue;
                }
                if (nowByte == lastByte)
                {
                    //lastByte省略|change
                    if (differentByteCount >= 2)
                    {
                        // The previous byte equals the current one, so it leaves the literal run
                        // and starts the repeat. The literal count drops by one and only the
                        // earlier bytes, from lastIndex, are written. Example: A B B becomes 01 A
                        // 82 B 00.
                        differentByteCount--;
                        builder.Add((byte)differentByteCount);
                        for (int k = 0; k < differentByteCount; k++)
                        {
                            builder.Add(rowData[k + lastIndex]);
                        }
                    }
                    differentByteCount = 0;
                    sameByteCount++;
                    // A repeat is flushed when it reaches 127, the most the 7 count bits can hold,
                    // or when the row ends. After a flush both counters are zero, so the next byte
                    // starts a new run.
                    if (sameByteCount >= 0b1111111 || i >= rowData.Length - 1)
                    {
                        builder.Add((byte)((1 << 7) | sameByteCount));
                        builder.Add(nowByte);
                        sameByteCount = 0;
                        differentByteCount = 0;
                    }
                }
                else
                {
                    //nowByte省略|off
                    if (sameByteCount >= 2)
                    {
                        // A repeat of two or more bytes has just ended, so it is written, and the
                        // literal run restarts at the current byte.
                        builder.Add((byte)((1 << 7) | sameByteCount));
                        builder.Add(lastByte);
                        lastIndex = i;
                    }
                    // The current byte counts as a possible start of the next repeat while it is
                    // also added to the literal run.
                    sameByteCount = 1;
                    differentByteCount++;
                    // Literal bytes are flushed once 127 have built up or at the last byte,
                    // copying differentByteCount bytes starting at lastIndex.
                    if (differentByteCount >= 0b1111111 || i >= rowData.Length - 1)
                    {
                        sameByteCount = 0;
                        builder.Add((byte)differentByteCount);
                        for (int k = 0; k < differentByteCount; k++)
                        {
                            builder.Add(rowData[k + lastIndex]);
                        }
                        differentByteCount = 0;
                    }
                }
                lastByte = nowByte;
            }
            // A literal block always has a count of at least 1 and a repeat always has the high
            // bit set, so 0x00 cannot be confused with either.
            builder.Add(0x00);//end
            return builder.ToArray();
        }

        /// <summary>
        /// Sets LastError to null, then asks for printer state: one attempt plus up to 10 retries,
        /// 100 ms apart, each with a 2000 ms read wait. A reply shorter than 6 bytes counts as no
        /// reply and returns false, leaving LastError null. The timeOut argument does not affect
        /// this polling.
        /// </summary>
        public bool WaitForPrinterReady(int timeOut = 60000)
        {
            LastError = null;
            var receiveData = UsbDevice.WriteAndRead(NorlenexPrintCmdBytes.GetPrinterState, 2000);
            int retryTimes = 0;
            while ((receiveData == null || receiveData.Length < 6) && retryTimes < 10)
            {
                Thread.Sleep(100);
                receiveData = UsbDevice.WriteAndRead(NorlenexPrintCmdBytes.GetPrinterState, 2000);
                ++retryTimes;
            }
            if (receiveData == null || receiveData.Length < 6)
            {
                return false;
            }
            else
            {
                var dataPack = new NorlenexCmdDataPack();
                dataPack.Data = receiveData.ToList();
                // The pack length is little-endian in bytes 1–2; a reply starting 0A 06 00 gives
                // length 6. OnPrinterStateChanged then sets LastError from the error codes.
                dataPack.Length = receiveData[1] + receiveData[2] * 0X100;
                OnPrinterStateChanged(dataPack);
            }
            isProcessing = false;
            return LastError == null || LastError.Value == PrinterError.NoError;
        }

        /// <summary>
        /// Builds the 0x82 diff frame: task ID, number of changed rows and copy count, each as 2
        /// bytes little-endian, then one block per changed row, then the 0x85 end byte. A row whose
        /// RLE form plus 4 exceeds MaxRowDataWidth goes out as a 0x83 block holding NewRow.
        /// Otherwise it goes out as a 0x84 block holding the RLE data from DifferentStartIndex.
        /// Example: 40 RLE bytes gives 44 ≤ 48, so the block is 0x84 with length 46.
        /// </summary>
        private byte[] GetChangePrintData(List<DifferentRowInfo> differentRows, int repeatCount)
        {
            List<byte> b = new List<byte>();
            b.Add(0x82);
            var taskId = GetTaskID();
            b.Add((byte)(taskId % 0x100));//taskId 低位在前
            b.Add((byte)(taskId / 0x100));

            b.Add((byte)(differentRows.Count % 0x100));
            b.Add((byte)(differentRows.Count / 0x100));

            b.Add((byte)(repeatCount % 0x100));
            b.Add((byte)(repeatCount / 0x100));

            foreach (var row in differentRows)
            {
                byte[] rowData = RleRow(row.Data);
                if (rowData.Length + 4 > MaxRowDataWidth)
                {
                    // Block length for 0x83 is the raw row length plus the 4 header bytes,
                    // followed by the row index, then the unencoded NewRow bytes.
                    int rowLen = row.Data.Length + 4;
                    b.Add(0x83);
                    b.Add((byte)(rowLen % 0x100));
                    b.Add((byte)(rowLen / 0x100));
                    b.Add((byte)(row.RowIndex % 0x100));
                    b.Add((byte)(row.RowIndex / 0x100));
                    b.AddRange(row.NewRow);
                }
                else
                {
                    // Block length for 0x84 is the RLE length plus 6, covering the length, row
                    // index and start index fields.
                    int rowLen = rowData.Length + 6;
                    b.Add(0x84);
                    b.Add((byte)(rowLen % 0x100));
                    b.Add((byte)(rowLen / 0x100));
                    b.Add((byte)(row.RowIndex % 0x100));
                    b.Add((byte)(row.RowIndex / 0x100));
                    b.Add((byte)(row.DifferentStartIndex % 0x100));
                    b.Add((byte)(row.DifferentStartIndex / 0x100));
                    b.AddRange(rowData);
                }
            }
            
            b.Add(0x85);
            return b.ToArray();
        }

        /// <summary>
        /// Builds the 0x80 full-page frame. The header holds the task ID, a 1/0 change-print flag,
        /// the byte width, the row count and the copy count, all 2-byte little-endian. Each new row
        /// follows as 0x18 plus its RLE form. Consecutive rows equal to the previous one collapse
        /// into 0x81 plus a 2-byte count. The frame has no end byte of its own.
        /// </summary>
        private byte[] GetPrintData(PrintImageInfo image, bool isChangePrint, int repeatCount)
        {
            List<byte> b = new List<byte>();
            int byteWidth = image.Width;
            int rowCount = image.Height;
            b.Add(0x80);
            var taskId = GetTaskID();
            b.Add((byte)(taskId % 0x100));
            b.Add((byte)(taskId / 0x100));
            if(isChangePrint)
                b.Add((byte)1);
            else
                b.Add((byte)0);
            b.Add((byte)(byteWidth % 0x100));
            b.Add((byte)(byteWidth / 0x100));

            b.Add((byte)(rowCount% 0x100));
            b.Add((byte)(rowCount/ 0x100));

            b.Add((byte)(repeatCount % 0x100));
            b.Add((byte)(repeatCount / 0x100));

            byte[] lastRow = null;
            int sameRowCount = 0;
            for (var i = 0; i < rowCount; i++)
            {
                var rowData = image.Data[i];
                
                // Example rows R1 R1 R1 R2 encode as 18 RLE(R1), then 81 02 00, then 18 RLE(R2);
                // the count excludes the first copy, which was already sent.
                if (IsSameRow(lastRow, rowData))
                {
                    sameRowCount++;
                    // If the page ends inside a run of repeats, the pending 0x81 count must be
                    // written here because the loop finishes without reaching a differing row.
                    if (i == rowCount - 1)
                    {
                        b.Add(0x81);
                        b.Add((byte)(sameRowCount % 0x100));
                        b.Add((byte)(sameRowCount / 0x100));
                    }
                    continue;
                }
                if (sameRowCount > 0)
                {
                    b.Add(0x81);
                    b.Add((byte)(sameRowCount % 0x100));
                    b.Add((byte)(sameRowCount / 0x100));
                    sameRowCount = 0;
                }
                byte[] rowDataR = RleRow(rowData);
                b.Add(0x18);
                b.AddRange(rowDataR);

                lastRow = rowData;
            }
            
            return b.ToArray();
        }



        /// <summary>
        /// Packs pixels eight to a byte, with the leftmost pixel in the highest bit. The byte width
        /// is ceil(width / 8) capped at MaxRowDataWidth, so a 390-pixel image gives 49 bytes, cut
        /// to 48; pixels past 384 are dropped. Unused bits of the last byte stay 0, so a width of
        /// 10 sets only the top two bits of byte 2.
        /// </summary>
        private PrintImageInfo GetPrintImageInfo(IImage image)
        {
            var byteWidth = (int)Math.Ceiling(image.Width / 8.0);
            var maxWidth = MaxRowDataWidth;
            byteWidth = Math.Min(byteWidth, maxWidth);

            var rowCount = image.Height;
            PrintImageInfo info = new PrintImageInfo(byteWidth, image.Height);
            for (int j = 0; j < rowCount; j++)
            {
                var rowData = info.Data[j];
                for (int i = 0; i < byteWidth; i++)
                {
                    int v = 0;
                    for (var k = 0; k < 8; k++)
                    {
                        var x = i * 8 + k;
                        if (x >= image.Width)
                        {
                            break;
                        }
                        System.Drawing.Color color = image.GetColor(x, j);
                        if (IsBlack(color))
                        {
                            //Set
                            v = v | (1 << (7 - k));
                        }
                    }
                    rowData[i] = (byte)v;
                }
            }
            return info;
        }
        /// <summary>
        /// Stops the run: it clears the queues and change progress, marks the run as ending, and
        /// resets autoResetEvent so that an earlier signal cannot release a later wait.
        /// </summary>
        protected override void OnPrintTaskCancel(PrintTask printTask)
        {
            isContinue = false;
            needFillData = true;
            pageDatas.Clear();
            printTask.ChangePrintDics.Clear();
            isEnding = true;
            autoResetEvent.Reset();
            try
            {
                if (null != printTask.PrintItem.Image)
                {
                    printTask.PrintItem.Image.Dispose();
                }
                // The cancel command goes out at most once per run. When curCount has not reached
                // TotalPageCount, the method pauses 625 ms after sending it before going on.
                if (!isAlreadyCancel)
                {
                    Send(NorlenexPrintCmdBytes.CancelPrintTask);
                    if (curCount != TotalPageCount)
                    {
                        System.Threading.Thread.Sleep(625);
                    }
                    isAlreadyCancel = true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            curCount = 0;
            LogUtil.Debug("打印取消!curCount = 0;");
            LastTaskCancelTime = DateTime.Now;
            // The current task is cleared only when it is the task being cancelled, but the whole
            // pending list is emptied.
            if (CurrentPrintTask == printTask)
            {
                CurrentPrintTask = null;
            }
            PrintTaskList.Clear();
        }
        /// <summary>
        /// Set to the current time by each OnPrintTaskCancel.
        /// </summary>
        protected virtual DateTime? LastTaskCancelTime { get; set; }

        public override void OnPrintInit()
        {
            OnPrinterDeviceListenStart();
        }
        /// <summary>
        /// Does nothing while offline. Otherwise it drops any partial pack so that parsing restarts
        /// at a start byte, then opens the device.
        /// </summary>
        public override void OnPrinterDeviceListenStart()
        {
            if (!IsOnline)
                return;
            _currentPack = null;
            UsbDevice?.Open();
        }

        /// <summary>
        /// Clears the partial pack, stops the base message loop and closes the device, passing
        /// isAppExit through to Close.
        /// </summary>
        public override void OnPrinterDeviceListenStop(bool isAppExit = false)
        {
            _currentPack = null;
            StopMessageLoop();
            UsbDevice?.Close(true, isAppExit);
        }
        /// <summary>
        /// Resumes a paused or faulted task. If the state check finds an error, the error is copied
        /// to the task and shown in a toast (duration argument 60). Otherwise isContinue makes
        /// ExecutePrintTask recalculate the starting page. The task is added to PrintTaskList only
        /// for ExecutePrintTask to remove it again.
        /// </summary>
        public override void ContinueTask(PrintTask printTask)
        {
            if (!IsOnline)
                return;
            WaitForPrinterReady(60000);
            if (LastError != null && LastError.Value != PrinterError.NoError)
            {
                printTask.PrinterError = LastError;
                ToastUtil.ShowInformation(ResourceUtil.GetString(LastError.Value.ToStringExt()), null, 60);
            }
            else
            {
                CurrentPrintTask = printTask;
                PrintTaskList.Add(printTask);
                isContinue = true;
                isEnding = false;
                needFillData = true;
                OnPrinterDeviceListenStart();
                ExecutePrintTask(printTask);
            }
        }

        /// <summary>
        /// Aborts the fill thread if it is still running and ignores any exception from Abort; the
        /// field is always set to null afterwards.
        /// </summary>
        private void CloseChangePrintThread()
        {
            try
            {
                if (fillDataThread != null && fillDataThread.IsAlive)
                {
                    fillDataThread.Abort();
                }
            }
            catch
            {

            }
            finally
            {
                fillDataThread = null;
            }
        }
        /// <summary>
        /// 执行打印任务
        /// </summary>
        /// <param name="printTask"></param>
        protected override void ExecutePrintTask(PrintTask printTask)
        {
            // Only the queue removal and the state changes run on the caller's thread; all device
            // work happens on the background print thread below.
            PrintTaskList.Remove(printTask);
            printTask.State = PrintTaskState.Printing;
            State = PrinterState.Printing;
            this.isAlreadyCancel = false;
            _printTaskThread = new Thread(() =>
            {
                try
                {
                    LogUtil.Info(String.Format("打印开始:{0}", printTask.ID));
                    var printedPageCount = printTask.PrintedCount;
                    // Without a ready reply, or with a printer error, the task faults using the
                    // error returned by GetLastError.
                    if (!WaitForPrinterReady())
                    {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        return;
                    }
                    // Removing before adding keeps exactly one handler attached across repeated
                    // runs. Reading starts before any frame is sent so that progress packs reach
                    // ParseCallbackData.
                    UsbDevice.DataCallback -= UsbDevice_DataCallback;
                    UsbDevice.DataCallback += UsbDevice_DataCallback;
                    UsbDevice.Start();
                    var startPageNumber = 1;
                    var endPageNumber = 1;
                    var isChangePrint = printTask.IsChangePrint;
                    // With an explicit page range, the pages already done are copies per page
                    // times the pages before the current one, plus the copies of the current page.
                    // Example: PrintCount 3, start 2, current 4, PrintedCount 1 gives 3×2+1 = 7.
                    if (printTask.PrintItem.StartPageNumber != null && printTask.PrintItem.EndPageNumber != null)
                    {
                        startPageNumber = printTask.PrintItem.StartPageNumber.Value;
                        endPageNumber = printTask.PrintItem.EndPageNumber.Value;
                        printedPageCount = printTask.PrintCount * (printTask.CurrentPageNumber - startPageNumber) + printTask.PrintedCount;
                    }
                    LogUtil.Info("startPageNumber:" + startPageNumber + ",isChangePrint:" + isChangePrint);
                    // Copies times pages, with a copy count of 0 treated as 1. PrintCount 3 over
                    // pages 2–5 gives 12.
                    TotalPageCount = Math.Max(printTask.PrintCount, 1) * (endPageNumber - startPageNumber + 1);
                    var printCount = 0;

                    
                    // Once any page has been flagged as over height, later runs of this task take
                    // the non-change branch.
                    if (isChangePrint && !printTask.IsPrintDataOverHeight)
                    {
                        if(isContinue)
                        {
                            //curCount递变特殊处理:回归递变的某页的分页 还有进度微调用的
                            int tPrintCount = printTask.PrintCount;
                            int tCurCount = curCount;
                            // On resume with several copies, the page to restart from is curCount
                            // / PrintCount + 1 in both branches; only the log text differs.
                            // Example: curCount 7 with 3 copies gives 2 remainder 1, so page 3;
                            // curCount 6 gives 2 remainder 0, also page 3.
                            if(printTask.PrintCount > 1)
                            {
                                int tPageNum = tCurCount / tPrintCount;
                                int tRemainder = tCurCount % tPrintCount;
                                if(tRemainder == 0)
                                {
                                    LogUtil.SystemInfo($"整除前:{tPageNum}");
                                    tPageNum = tPageNum+1;
                                    LogUtil.SystemInfo($"整除后:{tPageNum}");
                                }
                                else
                                {
                                    tPageNum = tPageNum + 1;
                                    LogUtil.SystemInfo($"未整除后:{tPageNum}");
                                }
                                printTask.UpdatePageNumber(tPageNum);
                                LogUtil.SystemInfo($"printTask.CurrentPageNumber is {printTask.CurrentPageNumber}");
                            }
                            else
                            {
                                //获取剩余递变打印进度
                                int tKey = printTask.ChangePrintDics.Keys.LastOrDefault();
                                // With one copy per page, the last change-print entry is only
                                // logged, and the page number is taken from printedPageCount.
                                if (printTask.ChangePrintDics.ContainsKey(tKey))
                                {
                                    LogUtil.SystemInfo($"1份递变打印续打进度:第{tKey}页第{printTask.ChangePrintDics[tKey]}张");
                                }
                                printTask.UpdatePageNumber(printedPageCount);
                            }
                            // After a resume, the printed count and cached pages are cleared, so
                            // the first resumed page goes out as a full frame rather than a diff.
                            printTask.PrintedCount = 0;
                            pageDatas.Clear();
                            lastImageInfo = null;
                            needFillData = true;
                            hasBeenSend = false;
                        }
                        if (needFillData)
                        {
                            // Any previous fill thread is aborted first so that two threads never
                            // feed the printer at the same time.
                            CloseChangePrintThread();
                            // Pages are rendered and sent on the thread returned by
                            // UIAction.STAAsync, which is kept in fillDataThread so that the
                            // completion, fault and end handlers can abort it.
                            fillDataThread = UIAction.STAAsync(() =>
                            {
                                lastImageInfo = null;
                                pageDatas.Clear();
                                hasBeenSend = false;
                                for (var pageNumber = printTask.CurrentPageNumber; pageNumber <= endPageNumber; pageNumber++)
                                {
                                    LogUtil.Info("pageNumber:" + pageNumber + ",endPageNumber:" + endPageNumber + ",PrintedCount:" + printTask.PrintedCount + ",printedPageCount:" + printedPageCount);
                                    printTask.PrintItem.Image = printTask.GetBitmap(pageNumber);
                                    printCount = printTask.PrintCount;
                                    printTask.CurrentPageNumber = pageNumber;
                                    //递变分页识别：当前打印页是否是被递变打印过的 | 是：printCount-递变末页已打印张数 | 否：和非递变一样仅循环一次发一页
                                    if (printTask.ChangePrintDics.ContainsKey(pageNumber) && printTask.PrintCount > 1)
                                    {
                                        // A page that already has copies recorded in
                                        // ChangePrintDics sends only the rest; with 5 copies and 2
                                        // recorded, printCount is 3.
                                        printCount = printTask.PrintCount - printTask.ChangePrintDics[pageNumber];
                                    }
                                    LogUtil.Info($"pageNumber is {pageNumber},printCount is {printCount}");
                                    var actualPrintItem = GetActualPrintItem(printTask.PrintItem);

                                    var imageInfo = GetPrintImageInfo(actualPrintItem.Image);

                                    var isSend = false;
                                    byte[] dataToSend = null;
                                    if (lastImageInfo != null)//非首页
                                    {
                                        LogUtil.Info("非首次发送");
                                        var differentRows = PrintImageInfo.GetDifferentRows(lastImageInfo, imageInfo);
                                        LogUtil.SystemInfo($"differentRows.Count is {differentRows.Count}");
                                        // A diff is sent only while the changed rows plus the
                                        // previous page's height stay within MaxBufferRowCount.
                                        // With a 600-row previous page, 150 changed rows (750)
                                        // fit, but 250 (850) fall through to a full frame.
                                        if (differentRows.Count + lastImageInfo.Height <= MaxBufferRowCount)
                                        {
                                            LogUtil.Info("小于限高");
                                            // Before each send, the loop stops on a printer error,
                                            // on a faulted task (completing it) or on a cancelled
                                            // task (cancelling it).
                                            if (LastError != null && LastError.Value != PrinterError.NoError)
                                            {
                                                printTask.PrinterError = GetLastError();
                                                printTask.State = PrintTaskState.Fault;
                                                return;
                                            }
                                            if (printTask.State == PrintTaskState.Fault)
                                            {
                                                OnPrintTaskCompleted(printTask);
                                                return;
                                            }
                                            if (printTask.State == PrintTaskState.Canceled)
                                            {
                                                OnPrintTaskCancel(printTask);
                                                return;
                                            }
                                            dataToSend = GetChangePrintData(differentRows, printCount);
                                            Send(dataToSend);
                                            LogUtil.Info("发送82指令");
                                            // The last page of the range is followed by a full-cut
                                            // command.
                                            if (pageNumber == endPageNumber)
                                            {
                                                Send(NorlenexPrintCmdBytes.GoToFullCut);
                                            }
                                            if (autoResetEvent.WaitOne(5000))
                                            {

                                            }
                                            else
                                            {//备用方各保证打印页数正确性
                                                // After a 5 s wait without progress, curCount jumps
                                                // to the page number, but only once some progress
                                                // has already been counted.
                                                if (pageNumber > curCount && curCount > 0)
                                                {
                                                    curCount = pageNumber;
                                                    CurrentPrintTask?.UpdateProgress(curCount);
                                                }
                                            }
                                            isSend = true;
                                        }
                                        else
                                        {
                                            if (LastError != null && LastError.Value != PrinterError.NoError)
                                            {
                                                printTask.PrinterError = GetLastError();
                                                printTask.State = PrintTaskState.Fault;
                                                return;
                                            }
                                            if (printTask.State == PrintTaskState.Fault)
                                            {
                                                OnPrintTaskCompleted(printTask);
                                                return;
                                            }
                                            if (printTask.State == PrintTaskState.Canceled)
                                            {
                                                OnPrintTaskCancel(printTask);
                                                return;
                                            }

                                            dataToSend = GetPrintData(imageInfo, isChangePrint, printCount);
                                            Send(dataToSend);
                                            // A single 0xFF byte follows the full frame, written
                                            // with a 10 s timeout.
                                            UsbDevice.Write(new byte[1] { 0xFF }, 10000);


                                            if (autoResetEvent.WaitOne(5000))
                                            {

                                            }
                                            else
                                            {
                                                if (pageNumber > curCount)
                                                {
                                                    curCount = pageNumber;
                                                    CurrentPrintTask?.UpdateProgress(curCount);
                                                }
                                            }
                                        }
                                        isSend = true;
                                    }
                                    if (!isSend)
                                    {
                                        LogUtil.Info("第一次发送");
                                        LogUtil.Info($"发送开始,{imageInfo.Height}");
                                        // The first page, or the first after a tall page, goes out
                                        // as a full frame with the change-print flag set; it
                                        // becomes the diff base for the pages after it.
                                        if (imageInfo.Height <= MaxBufferRowCount)
                                        {
                                            LogUtil.Info("80 01 --当成模版");
                                            dataToSend = GetPrintData(imageInfo, isChangePrint, printCount);
                                            Send(dataToSend);
                                            UsbDevice.Write(new byte[1] { 0xFF }, 10000);
                                            if (autoResetEvent.WaitOne(5000))
                                            {

                                            }
                                            else
                                            {
                                                if (pageNumber > curCount)
                                                {
                                                    curCount = pageNumber;
                                                    CurrentPrintTask?.UpdateProgress(curCount);
                                                }
                                            }
                                        }
                                        else//超高
                                        {
                                            // A page taller than the buffer sends each copy as its
                                            // own single-copy, non-change frame, cut into 64-byte
                                            // chunks. Between copies a gap feed is sent, and a
                                            // full cut follows the final copy of the final page.
                                            // The flag makes later runs use the non-change branch.
                                            printTask.IsPrintDataOverHeight = true;
                                            for (int i = 0; i < printCount; i++)
                                            {
                                                LogUtil.Info("82 00 --大于限高  按份数发");
                                                dataToSend = GetPrintData(imageInfo, false, 1);
                                                ProcessPrintData(dataToSend);
                                                if (pageNumber == endPageNumber && i == printCount - 1)
                                                {
                                                    Send(NorlenexPrintCmdBytes.GoToFullCut);
                                                }
                                                else
                                                {
                                                    Send(NorlenexPrintCmdBytes.GoToGap);//赶纸到前端隔纸位
                                                }
                                                if (autoResetEvent.WaitOne(5000))
                                                {

                                                }
                                                else
                                                {
                                                    if (pageNumber > curCount)
                                                    {
                                                        curCount = pageNumber;
                                                        CurrentPrintTask?.UpdateProgress(curCount);
                                                    }
                                                }
                                            }
                                        }
                                    }


                                    // Only a page that fits in the buffer becomes the diff base; a
                                    // tall page sets the base to null, so the next page is sent in
                                    // full.
                                    if (imageInfo.Height <= MaxBufferRowCount)
                                    {
                                        lastImageInfo = imageInfo;
                                    }
                                    else
                                    {
                                        lastImageInfo = null;
                                    }
                                    // After each page, the task's printed count is set to the
                                    // device-reported curCount.
                                    printTask.PrintedCount = curCount;
                                }
                            });
                        }
                    }
                    else      //非递变
                    {
                        // The non-change path renders page 0 only and prints it TotalPageCount −
                        // PrintedCount times; 12 total with 5 done gives 7.
                        UIAction.STAAsync(() =>
                        {
                            {
                                pageDatas.Clear();
                                hasBeenSend = false;
                                var pageNumber = 0;
                                printTask.PrintItem.Image = printTask.GetBitmap(pageNumber);
                                printCount = TotalPageCount - printTask.PrintedCount;
                                var actualPrintItem = GetActualPrintItem(printTask.PrintItem);

                                var imageInfo = GetPrintImageInfo(actualPrintItem.Image);
                                // A tall page is sent once per copy in 64-byte chunks, waiting 50
                                // ms for progress after each. If nothing has been counted yet,
                                // curCount is raised to 1 once.
                                if (imageInfo.Height > MaxBufferRowCount)//非递变大于限高(重发)
                                {
                                    printTask.IsPrintDataOverHeight = true;
                                    int i = 0;
                                    while(i<printCount)
                                    {
                                        byte[] wait4data = GetPrintData(imageInfo, false, 1);

                                        LogUtil.Info($"非递变打印的数据:{string.Join(" ", wait4data)},长度:{wait4data.Length}");
                                        ProcessPrintData(wait4data);
                                        LogUtil.Info("非递变打印的数据:正常打印--超高--打印份数--80 00");
                                        i++;
                                        if (autoResetEvent.WaitOne(50))
                                        {

                                        }
                                        else
                                        {
                                            if (curCount == 0)
                                            {
                                                LogUtil.Info("修正1页");
                                                curCount++;
                                                CurrentPrintTask?.UpdateProgress(curCount);
                                            }
                                        }
                                    }
                                }
                                else//非递变不超高可一次性发送序打印
                                {
                                    // A page that fits is sent as one frame whose copy count makes
                                    // the printer repeat it, so only one transfer is needed.
                                    var wait4data = GetPrintData(imageInfo, isChangePrint, printCount);
                                    LogUtil.Info($"非递变打印的数据:{string.Join(" ", wait4data)},长度:{wait4data.Length}");
                                    LogUtil.Info("非递变打印的数据:正常打印--未超高 发一次数据打多页(提速)--80 00");
                                    Send(wait4data);
                                    if (autoResetEvent.WaitOne(50))
                                    {

                                    }
                                    else
                                    {
                                        if (curCount == 0)
                                        {
                                            LogUtil.Info("修正1页");
                                            curCount++;
                                            CurrentPrintTask?.UpdateProgress(curCount);
                                        }
                                    }
                                }
                            }
                        });
                       
                    }
                    // Monitor loop, checked every 150 ms. When curCount reaches TotalPageCount, it
                    // resets all run state, closes the device and marks the task Completed. The
                    // loop also exits when the task is cancelled or PrintedPageCount passes
                    // TotalPageCount.
                    while (printTask.PrintedPageCount <= TotalPageCount && printTask.State != PrintTaskState.Canceled)
                    {
                        if (curCount >= TotalPageCount)
                        {
                            curCount = 0;
                            needFillData = true;
                            hasBeenSend = false;
                            pageDatas.Clear();
                            printTask.ChangePrintDics.Clear();
                            lastImageInfo = null;
                            UsbDevice.Close(true, false);
                            if (printTask.State != PrintTaskState.Canceled)
                            {
                                printTask.State = PrintTaskState.Completed;
                                break;
                            }
                        }
                        System.Threading.Thread.Sleep(150);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception on the print thread faults the task and reports the printer as
                    // offline.
                    LogUtil.Log(ex, "");
                    printTask.PrinterError = PrinterError.Offlined;
                    printTask.State = PrintTaskState.Fault;
                }
            });
            // A background thread does not keep the process alive after the application's
            // foreground threads end.
            _printTaskThread.IsBackground = true;
            _printTaskThread.Name = "打印线程" + _printTaskThread.ManagedThreadId;
            _printTaskThread.Start();
        }

        /// <summary>
        /// Logs the received bytes as hex, adds them to dataQueue and parses at once, so a packet
        /// split across several callbacks is put together in order.
        /// </summary>
        private void UsbDevice_DataCallback(byte[] data)
        {
            LogUtil.Info("UsbDevice_DataCallback:" + BitConverter.ToString(data.ToArray()));
            for (int index = 0; index < data.Length; index++)
            {
                dataQueue.Enqueue(data[index]);
            }
            ParseCallbackData();
        }

        /// <summary>
        /// Same as UsbDevice_DataCallback but without logging.
        /// </summary>
        private void UsbListener_DataCallback(byte[] data)
        {
            for (int index = 0; index < data.Length; index++)
            {
                dataQueue.Enqueue(data[index]);
            }
            ParseCallbackData();
        }

        /// <summary>
        /// Records the current page with 0 copies if no change progress exists yet, then takes the
        /// next queued frame. Tall jobs are sent in 64-byte chunks, others in one Send.
        /// Queue.Dequeue throws when pageDatas is empty.
        /// </summary>
        private void ProcessPrintData(PrintTask printTask)
        {
            if (printTask.ChangePrintDics.Count == 0)
                printTask.ChangePrintDics[printTask.CurrentPageNumber] = 0;
            var dataToSend = pageDatas.Dequeue();
            if (printTask.IsHeightGreatEqualThan70)
            {
                ProcessPrintData(dataToSend);
            }
            else
            {
                Send(dataToSend);
            }
        }

        /// <summary>
        /// Sends ceil(length / 64) chunks in order; a 150-byte frame gives two 64-byte chunks and
        /// one of 22. An empty array sends nothing.
        /// </summary>
        private void ProcessPrintData(byte[] dataToSend)
        {
            var totalCount = (dataToSend.Length / BufferLen);
            var remainder = (dataToSend.Length % BufferLen);
            if (remainder > 0)
            {
                totalCount++;
            }
            for (int totalIndex = 0; totalIndex < totalCount; totalIndex++)
            {
                {
                    var sendCount = dataToSend.Length - totalIndex * BufferLen;
                    if (sendCount > BufferLen)
                    {
                        sendCount = BufferLen;
                    }
                    byte[] data = new byte[sendCount];
                    Array.Copy(dataToSend, totalIndex * BufferLen, data, 0, sendCount);
                    Send(data);
                }
            }
        }


        /// <summary>
        /// Only state changes of the current task are acted on: Completed and Canceled go to their
        /// handlers, and the other states are ignored. Exceptions are logged, not rethrown.
        /// </summary>
        public override void OnPrintTaskStateChanged(PrintTask printTask)
        {
            try
            {
                if (printTask == CurrentPrintTask)
                {
                    switch (printTask.State)
                    {
                        case PrintTaskState.Waiting:
                            break;
                        case PrintTaskState.Printing:
                            break;
                        case PrintTaskState.Paused:
                            break;
                        case PrintTaskState.Fault:
                            break;
                        case PrintTaskState.Completed:
                            OnPrintTaskCompleted(printTask);
                            LogUtil.Info("OnPrintTaskStateChanged----------OnPrintTaskCompleted");
                            break;
                        case PrintTaskState.Canceled:
                            OnPrintTaskCancel(printTask);
                            LogUtil.Info("OnPrintTaskStateChanged----------OnPrintTaskCancel");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error(ex);
            }
        }

        /// <summary>
        /// The page in progress when the fault happened counts as not printed: PrintedCount becomes
        /// curCount − 1, floored at 0, so curCount 4 gives 3. Progress is still reported as
        /// curCount. CurrentPrintTask is used in preference to the argument, and exceptions are
        /// swallowed.
        /// </summary>
        protected override void OnPrintTaskFault(PrintTask printTask)
        {
            CloseChangePrintThread();
            try
            {
                //补偿一份打印页数
                if (this.CurrentPrintTask != null)
                {
                    CurrentPrintTask.PrintedCount = curCount - 1;
                    if (CurrentPrintTask.PrintedCount < 0)
                    {
                        CurrentPrintTask.PrintedCount = 0;
                    }
                    CurrentPrintTask.UpdateProgress(curCount);
                    ProcessFaultTask(CurrentPrintTask);
                }
                else
                {
                    printTask.PrintedCount = curCount - 1;
                    if (printTask.PrintedCount < 0)
                    {
                        printTask.PrintedCount = 0;
                    }
                    printTask.UpdateProgress(curCount);
                    ProcessFaultTask(printTask);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// For a change-print task, lowers the copy count of the last recorded page by one, floored
        /// at 0; {3:2} becomes {3:1}. Resuming then reprints that copy.
        /// </summary>
        private void ProcessFaultTask(PrintTask printTask)
        {
            if (printTask.IsChangePrint)
            {
                if (printTask.ChangePrintDics.Count > 0)
                {
                    var key = printTask.ChangePrintDics.LastOrDefault().Key;//当前页
                    var val = printTask.ChangePrintDics[key];//当前页已打印份数
                    LogUtil.SystemInfo($"递变断续进度:第{key}页第{val}张");
                    val--;
                    if (val < 0)
                    {
                        val = 0;
                    }
                    printTask.ChangePrintDics[key] = val;
                }
            }
        }
        /// <summary>
        /// Same reset as completion except that it leaves isContinue, isEnding and the device
        /// connection unchanged.
        /// </summary>
        protected override void OnPrintTaskEnd(PrintTask printTask)
        {
            CloseChangePrintThread();
            curCount = 0;
            needFillData = true;
            hasBeenSend = false;
            pageDatas.Clear();
            printTask.ChangePrintDics.Clear();
            LogUtil.Debug("打印结束!curCount = 0;");
        }
        /// <summary>
        /// Resets all run state so that the next task starts clean, then closes the device.
        /// </summary>
        protected override void OnPrintTaskCompleted(PrintTask printTask)
        {
            CloseChangePrintThread();
            curCount = 0;
            isContinue = false;
            needFillData = true;
            hasBeenSend = false;
            pageDatas.Clear();
            printTask.ChangePrintDics.Clear();
            isEnding = true;
            LogUtil.Debug("打印完成!curCount = 0;");
            if (!isAlready)
            {
                try
                {
                    if (printTask.IsChangePrint && !printTask.IsPrintDataOverHeight)
                    {
                    }
                    isAlready = true;
                }
                catch (Exception ex)
                {
                    LogUtil.Error(ex);
                }
            }
            UsbDevice?.Close(true, false);
        }
       
        /// <summary>
        /// When LastError holds anything other than NoError, copies it to the task, faults the task
        /// and returns false; otherwise returns true.
        /// </summary>
        private bool CheckPrintTaskStatus(PrintTask printTask, bool validStatus = true)
        {
            var validError = LastError != null && LastError.Value != PrinterError.NoError;
            if (validError)
            {
                printTask.PrinterError = LastError;
                printTask.State = PrintTaskState.Fault;
                return false;
            }
            else if (validStatus && validError)
            {
                if (printTask.State == PrintTaskState.Fault)
                {
                    LogUtil.SystemInfo($"CheckPrintTaskStatus----------OnPrintTaskFault");
                    OnPrintTaskFault(printTask);
                    return false;
                }
                if (printTask.State == PrintTaskState.Canceled)
                {
                    LogUtil.SystemInfo($"CheckPrintTaskStatus----------OnPrintTaskCancel");
                    OnPrintTaskCancel(printTask);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Each progress pack adds exactly one page, whatever its payload. The count is pushed to
        /// the task and, by reflection, to a writable PrintedPageCount property on DataContext if
        /// one exists. The waiting sender is released only when a current task exists.
        /// </summary>
        protected virtual void OnPrintProgressChanged(NorlenexCmdDataPack dataPack)
        {
            curCount++;
            LogUtil.Info($"curCount={curCount}");
            if (CurrentPrintTask != null)
            {
                CurrentPrintTask.UpdateProgress(curCount);
                if (DataContext != null)
                {
                    System.Reflection.PropertyInfo curProgressInfo = DataContext.GetType().GetProperty("PrintedPageCount");
                    if (curProgressInfo != null && curProgressInfo.CanWrite)
                    {
                        curProgressInfo.SetValue(DataContext, curCount, null);
                    }
                }
                autoResetEvent.Set();
            }
        }

        /// <summary>
        /// 从接收队列中按长度拿取数据、处理、移除包数据
        /// </summary>
        protected virtual void ParseCallbackData()
        {
            while (dataQueue.Count > 0)
            {
                var data = dataQueue.Dequeue();
                // Bytes before a start byte of 10 are discarded, so the parser re-synchronises
                // after noise or an abandoned packet.
                if (_currentPack == null)
                {
                    {
                        if (data == 10)
                        {
                            _currentPack = new NorlenexCmdDataPack();
                            _currentPack.Data.Add(data);
                            _currentPack.ReceivedLength++;
                        }
                    }
                }
                else
                {
                    if (_currentPack == null)
                    {
                        return;
                    }
                    _currentPack.Data.Add(data);
                    _currentPack.ReceivedLength++;
                    if (_currentPack.ReceivedLength == 3)
                    {
                        // Once three bytes have arrived, the little-endian length in bytes 1–2 is
                        // known. A length above MaxPackLength drops the packet, and the search for
                        // the next start byte resumes.
                        _currentPack.Length = _currentPack.Data[1] + _currentPack.Data[2] * 0X100;
                        if (_currentPack.Length > MaxPackLength)
                        {
                            _currentPack = null;
                        }
                    }
                    else if (_currentPack.ReceivedLength >= MinPackLength)
                    {
                        // The length counts every byte after the start byte, so 0A 05 00 …
                        // completes at 6 bytes received. Byte 3 holds the callback command. The
                        // pack is discarded after handling, whether or not IsValidData accepted
                        // it.
                        if (_currentPack.Length + 1 == _currentPack.ReceivedLength)
                        {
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
        /// Converts device error codes to app errors. All five paper-detection failures become
        /// OutOfPaperPT20Series, and both overheat codes become Overheated. PrintHeadMismatch and
        /// any unlisted code become UnknowError.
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
                case NorlenexPrinterError.PaperUnDetected:
                case NorlenexPrinterError.PaperUnidentified:
                case NorlenexPrinterError.GapUnDetected:
                case NorlenexPrinterError.BlackMarkUnDetected:
                    return PrinterError.OutOfPaperPT20Series;
                case NorlenexPrinterError.HoleUnDetected:
                    return PrinterError.HoleUnDetected;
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
                default:
                    break;
            }
            return PrinterError.UnknowError;
        }

        /// <summary>
        /// Error codes start at byte 4, and there are Length − 4 of them; Length 6 gives codes in
        /// bytes 4 and 5. Only the first code decides LastError, and no codes means NoError.
        /// </summary>
        protected virtual void OnPrinterStateChanged(NorlenexCmdDataPack dataPack)
        {
            var errorCount = dataPack.Length - 4;
            var errors = new List<NorlenexPrinterError>();
            for (int i = 0; i < errorCount; i++)
            {
                errors.Add((NorlenexPrinterError)dataPack.Data[i + 4]);
            }
            var newError = PrinterError.NoError;
            if (errors.Count > 0)
            {
                if (errors.Count == 1 && errors.First() == NorlenexPrinterError.None)
                {
                    newError = PrinterError.NoError;
                }
                else
                {
                    newError = GetError(errors.First());
                }
            }
            LastError = newError;
        }

        /// <summary>
        /// Routes a completed pack by its command byte; unknown commands are ignored.
        /// </summary>
        protected void OnPrinterCallback(NorlenexCmdDataPack dataPack)
        {
            if (dataPack == null)
                return;
            switch (dataPack.CallbackCmd)
            {
                case NorlenexCallbackCmd.PrintProgressChanged:
                    OnPrintProgressChanged(dataPack);
                    break;
                case NorlenexCallbackCmd.PrinterStateChanged:
                    OnPrinterStateChanged(dataPack);
                    break;
                case NorlenexCallbackCmd.RFIDIdentity:
                    OnRFIDDataReceived(dataPack.Data);
                    break;
                default:
                    break;
            }
        }






        /// <summary>
        /// Acts only on 13-byte packs, whose bytes 4–11 are the tag ID, read as 16 hex characters.
        /// A new tag is acted on when RFIDNum is null or different, and a tag that reads as all
        /// zeros is ignored. The tag is stored, and on the UI thread the main window's non-public
        /// ShowCreateLabelView(false) is called by reflection; nothing happens if that method is
        /// absent.
        /// </summary>
        protected void OnRFIDDataReceived(List<byte> receiveData)
        {
            if (IsRFIDEnabled)
            {
                if (receiveData.Count == 13)
                {
                    LogUtil.Info("被动RFID数据:" + string.Join(" ", receiveData));
                    string rfidData = receiveData.GetRange(4, 8).ToHexString();
                    if ((!String.IsNullOrWhiteSpace(RFIDNum) && RFIDNum != rfidData) || RFIDNum == null)
                    {
                        bool sameRFIDWithBefore = (!String.IsNullOrWhiteSpace(RFIDNum) && RFIDNum == rfidData);
                        if (!String.IsNullOrWhiteSpace(rfidData) && !rfidData.Equals("0000000000000000") && !sameRFIDWithBefore)
                        {
                            RFIDNum = DeepCopier.Copy(rfidData);
                            UIAction.Run(() =>
                            {
                                var mainWindow = Application.Current.MainWindow;
                                if (mainWindow != null)
                                {
                                    MethodInfo mi = mainWindow.GetType()?.GetMethod("ShowCreateLabelView", BindingFlags.Instance | BindingFlags.NonPublic);
                                    if (mi != null)
                                    {
                                        mi.Invoke(mainWindow, new object[] { false });
                                    }
                                }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same path as the USB data callback: each byte is logged, added to dataQueue and then
        /// parsed.
        /// </summary>
        protected override void OnDataReceive(byte[] data)
        {
            for (int index = 0; index < data.Length; index++)
            {
                dataQueue.Enqueue(data[index]);
                LogUtil.SystemInfo("data:" + data[index].ToString());
            }
            ParseCallbackData();
        }
    }
}
