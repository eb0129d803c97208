/*
 * Runs print jobs for an ESC label printer on USB on a background thread, with pause, resume and
 * reconnect handling. ExecutePrintTask walks pages and copies, calling Print for each copy and
 * WaitForPrinterReady before and after it. A failed write surfaces as Offlined, which
 * IsEndPrintTask answers by reopening the device so the copy can be retried. Pause and
 * ContinueTask send the device's pause and resume commands and change the task state, while
 * WaitForPrinterReady keeps polling as long as the status byte reports a pause.
 */
using System;
using System.Collections;
using System.Threading;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;
using norlenex.USB;
using norlenex.Util;
using Utils;

namespace norlenex.Print.Printers
{
    public class PT_29EU : ESCPrinter
    {
        /// <summary>
        /// 暂停时间
        /// </summary>
        protected const int PauseTimeSpan = 1000;

        /// <summary>
        /// 暂停时间
        /// </summary>
        protected DateTime? PauseStartTime = null;

        public PT_29EU(string vid, string pid)
            : base(vid, pid)
        { }

        #region override

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // This is the delay between resending the state query and reading the reply in the
            // retry loop of WaitForPrinterReady.
            ReadTimeSpan = 150;//15ms太短，读取不到状态值
            DefaultName = "PT-29EU";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            IconPath = "pack://application:,,,/Print;component/Images/PT-29EU.png";
            MaxPrintWidth = 25;
            SeriesType = PrinterSeriesType.PT29EUSeries;
        }

        /// <summary>
        /// Writes the whole buffer with a 5000 ms timeout. A failed write is reported as Offlined,
        /// the one error IsEndPrintTask tries to recover from.
        /// </summary>
        protected override PrinterError Send(byte[] data)
        {
            bool isSuccess = UsbDevice.Write(data, 5000);

            if (isSuccess)
                return PrinterError.NoError;
            else
                return PrinterError.Offlined;
        }

        /// <summary>
        /// Removes the task from PrintTaskList and marks the task and the printer as printing, then
        /// starts the worker thread and returns at once. Progress is reported from the thread
        /// through UpdateProgress, UpdatePageNumber and OnPrintTaskCompleted.
        /// </summary>
        protected override void ExecutePrintTask(PrintTask printTask)
        {
            PrintTaskList.Remove(printTask);


            printTask.State = PrintTaskState.Printing;
            State = PrinterState.Printing;

            _printTaskThread = new Thread(() =>
                {
                    try
                    {
                        int printedIndex = printTask.PrintedCount;
                        Initalize(1);

                        // The printer is checked once with a 2500 ms budget before anything is
                        // sent; failure ends the task with the error WaitForPrinterReady recorded.
                        if (!WaitForPrinterReady(2500))
                        {
                            printTask.PrinterError = GetLastError();
                            printTask.State = PrintTaskState.Fault;
                            OnPrintTaskCompleted(printTask);
                            return;
                        }

                        int start = 1;
                        int end = 1;

                        if (printTask.PrintItem.StartPageNumber.HasValue && printTask.PrintItem.EndPageNumber.HasValue)
                        {
                            start = printTask.PrintItem.StartPageNumber.Value;
                            end = printTask.PrintItem.EndPageNumber.Value;
                            // Counts the copies finished on earlier pages of the range. For
                            // example, range 2–4, PrintCount 3, CurrentPageNumber 3 and
                            // PrintedCount 1 give 3*(3-2)+1 = 4.
                            printedIndex = printTask.PrintCount * (printTask.CurrentPageNumber - start) + printTask.PrintedCount;
                        }

                        // PrintCount is raised to at least 1 only here. With the example range and
                        // 3 copies, TotalPageCount becomes 3*(4-2+1) = 9.
                        int totalPageCount = Math.Max(printTask.PrintCount, 1) * (end - start + 1);
                        TotalPageCount = totalPageCount;

                        for (int i = printTask.CurrentPageNumber; i <= end; i++)
                        {
                            printTask.CurrentPageNumber = i;
                            printTask.PrintItem.Image = printTask.GetBitmap(i);
                            printTask.PrintItem.CarvingInfo = printTask.GetCarvingPaths(i);

                            // Starts at PrintedCount so copies already printed on a resumed page
                            // are skipped; PrintedCount is reset to 0 after each page.
                            for (int j = printTask.PrintedCount; j < printTask.PrintCount; j++)
                            {
                                if (printTask.State == PrintTaskState.Canceled
                                    || printTask.State == PrintTaskState.Fault)
                                {
                                    OnPrintTaskCompleted(printTask);
                                    return;
                                }

                                printTask.State = PrintTaskState.Printing;

                                if (printTask.PrintItem.WriteRFID)
                                {
                                    printTask.PrintItem.RFIDData = printTask.GetRFIDContent(i);
                                }

                                // A missing page image is fatal unless this printer also
                                // implements ICarvingDevice.
                                if (printTask.PrintItem.Image == null && !(this is ICarvingDevice))
                                {
                                    if (printTask.State == PrintTaskState.Printing)
                                    {
                                        printTask.PrinterError = PrinterError.UnknowError;
                                        printTask.State = PrintTaskState.Fault;
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                }

                                CurrentPageIndex = printedIndex;
                                PrinterError printerError = Print(printTask.PrintItem);
                                if (printerError != PrinterError.NoError)
                                {

                                    // If IsEndPrintTask returns false, the connection was restored
                                    // and the same copy is tried again.
                                    if (IsEndPrintTask(printerError, printTask))
                                    {
                                        printTask.PrinterError = printerError;
                                        printTask.State = PrintTaskState.Fault;
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                    // The decrement cancels the loop's j++, and PrintedCount is
                                    // not advanced, so the same copy index runs again.
                                    j--;
                                    continue;
                                }
                                else
                                {
                                    printedIndex++;
                                    printTask.UpdateProgress(printedIndex);
                                }

                                // A pause of PrintTimeSpan and a 2500 ms readiness check separate
                                // consecutive copies, and PrintedCount advances only after the
                                // printer reports ready.
                                Thread.Sleep(PrintTimeSpan);

                                if (!WaitForPrinterReady(2500))
                                {
                                    printTask.PrinterError = GetLastError();
                                    printTask.State = PrintTaskState.Fault;
                                    OnPrintTaskCompleted(printTask);
                                    return;
                                }
                                printTask.PrintedCount++;
                            }

                            printTask.PrintedCount = 0;
                            printTask.CurrentPageNumber++;
                            printTask.UpdatePageNumber(printTask.CurrentPageNumber);
                        }

                        printTask.State = PrintTaskState.Completed;
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex, "");
                        printTask.PrinterError = PrinterError.UnknowError;
                        printTask.State = PrintTaskState.Fault;
                    }

                    OnPrintTaskCompleted(printTask);
                });

            _printTaskThread.IsBackground = true;
            _printTaskThread.Name = "打印线程";
            _printTaskThread.Start();
        }

        /// <summary>
        /// Only Offlined triggers a close and reopen of the device, followed by a full 60000 ms
        /// readiness wait. Returning false means the printer answered ready and the copy should be
        /// retried; any other error ends the task.
        /// </summary>
        protected override bool IsEndPrintTask(PrinterError printerError, PrintTask printTask)
        {
            if (printerError == PrinterError.Offlined)
            {
                UsbDevice.Close(false);
                UsbDevice.Open();
                if (WaitForPrinterReady())
                {
                    return false;
                }
            }

            return true;
        }

        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            PrintItem printItem1 = base.GetActualPrintItem(printItem);

            return printItem1;
        }

        protected override int GetMaxTryGetStateCount()
        {
            return 15;
        }

        /// <summary>
        /// totalTime grows by 10 per pass regardless of real elapsed time, so timeOut limits the
        /// number of polls rather than wall-clock time. setPause keeps the loop running past that
        /// limit while the printer reports a pause. A canceled current task returns true.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            int totalTime = 0;

            UsbDevice.ClearReadChannel();

            var setPause = false;
            while (totalTime < timeOut || setPause)
            {
                if (State == PrinterState.Offline)
                {
                    return false;
                }

                //如果用户停止打印，break
                if (CurrentPrintTask.State == PrintTaskState.Canceled)
                {
                    return true;
                }

                setPause = false;

                //检测暂停
                if (PauseStartTime != null)
                {
                    var ts = (DateTime.Now - PauseStartTime.Value);
                    while (ts.TotalMilliseconds < PauseTimeSpan)
                    {
                        Thread.Sleep(10);
                        ts = (DateTime.Now - PauseStartTime.Value);
                    }
                }

                totalTime += 10;


                byte[] datas = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);

                int tryReadCount = 0;
                int tryReadMaxCount = GetMaxTryGetStateCount();
                // Retries while there is no reply or a reply longer than one byte, up to
                // GetMaxTryGetStateCount times, waiting ReadTimeSpan before each read. Any
                // non-null read ends the retries even if it is longer than one byte, and only its
                // first byte is decoded.
                while ((datas == null || datas.Length > 1) && tryReadCount < tryReadMaxCount)
                {
                    UsbDevice.Write(ESCCommandBytes.GetState, 10000);
                    Thread.Sleep(ReadTimeSpan);
                    datas = UsbDevice.Read(2000);
                    if (datas != null)
                    {
                        break;
                    }
                    tryReadCount++;
                }

                if (datas != null && datas.Length > 0)
                {
                    var vData = new byte[] { datas[0] };

                    // BitArray numbers bits from the least significant, so 0x10 sets bit 4 and
                    // calls OnError, 0x20 sets bit 5 and marks the task Pausing, 0x04 sets bit 2
                    // and polls again after 10 ms, and 0x00 means ready. Bit 4 is tested before
                    // bit 5, and bit 5 before bit 2.
                    BitArray bits = new BitArray(vData);

                    if (bits[4])
                    {
                        OnError();
                        return false;
                    }

                    if (bits[5])
                    {
                        if (CurrentPrintTask.State == PrintTaskState.Canceled)
                        {
                            return true;
                        }

                        CurrentPrintTask.State = PrintTaskState.Pausing;
                        setPause = true;
                        Thread.Sleep(100);
                        continue;
                    }
                    else if (bits[2])
                    {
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
                    // A null or empty reply after all retries is treated as the printer being
                    // offline.
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }

            LastError = PrinterError.Offlined;
            return false;
        }

        /// <summary>
        /// A current task paused on the device is resumed in place with the continue command. Any
        /// other task, such as one that faulted, has its error cleared and is queued again as
        /// Waiting.
        /// </summary>
        public override void ContinueTask(PrintTask printTask)
        {
            PauseStartTime = null;
            if (CurrentPrintTask == printTask && CurrentPrintTask.State == PrintTaskState.Pausing)
            {
                printTask.IsPaused = false;
                UsbDevice.Write(ContinuePrintCmd, 10000);
            }
            else
            {
                printTask.PrinterError = PrinterError.NoError;
                printTask.IsPaused = false;
                printTask.State = PrintTaskState.Waiting;
                AddPrintTask(printTask);
            }
        }

        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            PauseStartTime = null;
            base.OnPrintTaskBegin(printTask);
        }

        /// <summary>
        /// Marks the current task paused and sends the pause command, waiting up to 2000 ms for a
        /// reply. With no current task, only the base Pause runs.
        /// </summary>
        public override void Pause()
        {
            base.Pause();

            PrintTask printTask = CurrentPrintTask;
            if (printTask != null)
            {
                printTask.IsPaused = true;
                printTask.State = PrintTaskState.Pausing;
                UsbDevice.WriteAndRead(PausePrintCmd, 2000);//*不作异常性捕获，但最好不要设为0.
            }
        }

        protected static readonly byte[] ContinuePrintCmd = new byte[] { 0x1d, 0x28, 0x4c, 0x03, 0x00, 0x55, 0x03, 0x00 };

        protected static readonly byte[] PausePrintCmd = new byte[] { 0x1d, 0x28, 0x4c, 0x03, 0x00, 0x55, 0x03, 0x01 };


        #endregion


    }
}
