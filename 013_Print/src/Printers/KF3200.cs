/*
 * Drives a KF3200 label printer over USB with short ASCII commands wrapped in '&' characters, such
 * as &TOTAL, &DB, &ZS (progress), &ER (error status) and &ZZ (stop). ExecutePrintTask runs each
 * job on its own background thread. In a normal job it sends one rendered image with a copy count
 * and then paces progress with fixed sleeps. In a change-print job it starts a separate sending
 * thread, whose render task fills dic with the bytes for each page while the thread itself sends
 * those pages in order and polls the printer's printed count. The threads share curCount, dic,
 * CurrentPageIndex, printedPaged and LastError; ContinueTask sets isContinue so that a rerun
 * resumes from curCount, and OnPrintTaskCompleted or OnPrintTaskCancel reset this state
 * afterwards.
 */
using norlenex.Print.Carving;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using norlenex.Util;
using Utils;

namespace norlenex.Print.Printers
{
    /// <summary>
    /// Specialises T3300 by overriding its defaults, task execution, readiness polling and the
    /// completion and cancel handling.
    /// </summary>
    public class KF3200 : T3300
    {
        /// <summary>
        /// Thread running the change-print send loop; CloseChangePrintThread aborts it, or only
        /// clears this reference when called from that thread.
        /// </summary>
        private Thread fillDataThread;
        /// <summary>
        /// Last value passed to OnPrintProgressChanged; a resumed change-print job turns it into a
        /// start page and subtracts it from the count it sends.
        /// </summary>
        private int curCount = 0;
        /// <summary>
        /// Guards the start of the change-print sending thread; every reset path and ContinueTask
        /// set it back to true.
        /// </summary>
        private bool needFillData = true;
        /// <summary>
        /// Set only by ContinueTask, and cleared on completion or cancel; when true the
        /// change-print path offsets its start page and count by curCount.
        /// </summary>
        private bool isContinue = false;
        /// <summary>
        /// True when byte 6 of the last valid &amp;ZS&amp; reply equals 1.
        /// </summary>
        private bool IsRecover = false;
        private Queue<byte[]> pageDatas = new Queue<byte[]>();
        /// <summary>
        /// Printer-side printed count from the last valid &amp;ZS&amp; reply; the per-page wait in
        /// the send loop compares against it.
        /// </summary>
        private int printedPaged = 0;

        /// <summary>
        /// vid and pid pass straight to the base constructor.
        /// </summary>
        public KF3200(string vid, string pid)
            :base(vid, pid)
        {
        }

        /// <summary>
        /// The base defaults are applied first, so each value set here overrides its base
        /// counterpart.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // At 8 pixels per millimetre the resolution is 8 × 25.4 ≈ 203 pixels per inch.
            PixelCountPerMM = 8.0;
            DefaultName = "KF3200";
            EnabledDefaultName = true;
            PrintTimeSpan = 100;
            MaxPrintWidth = 256.0;
            PrintPosition = PrintPosition.Center;
            MinLabelHeight = 10;
            MinLabelWidth = 10;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultMarginRight = -1.0;
            // Builds a WPF pack URI into the Print assembly's resources, with the image path taken
            // from AppResHelper.
            IconPath = string.Format("{0}{1}", "pack://application:,,,/Print;component/", AppResHelper.CombinePathWithAttachAppCode("Images/", "TU900N.png", "App", true));
        }

        /// <summary>
        /// Clears change-print progress before a task runs: any running sending thread is stopped,
        /// the resume counter is zeroed and the task's per-page printed counts are emptied.
        /// </summary>
        protected override void DoSomething(PrintTask printTask)
        {
            CloseChangePrintThread();
            needFillData = true;
            curCount = 0;
            printTask.ChangePrintDics.Clear();
        }

        /// <summary>
        /// Takes the task off the queue and marks both the task and the printer as printing before
        /// the worker thread starts, so the rest of the job runs off the caller's thread.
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
                    int alreadyPrintCount = printTask.PrintedCount;
                    Initalize(1);
                    //显示总标签数
                    if (!WaitForPrinterReady(2500))
                    {
                        // WaitForPrinterReady has already stored the failure in LastError, which
                        // GetLastError reports here.
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        OnPrintTaskCompleted(printTask);
                        return;
                    }

                    // The range defaults to page 1 only; an explicit range is used only when both
                    // its start and its end are set.
                    int curPageNumber = 1;
                    int endPageNumber = 1;
                    if (printTask.PrintItem.StartPageNumber.HasValue &&
                        printTask.PrintItem.EndPageNumber.HasValue)
                    {
                        curPageNumber = printTask.PrintItem.StartPageNumber.Value;
                        endPageNumber = printTask.PrintItem.EndPageNumber.Value;
                        alreadyPrintCount = printTask.PrintCount * (printTask.CurrentPageNumber - curPageNumber) + printTask.PrintedCount;
                    }

                    // PrintCount below 1 counts as one copy. For example, 3 copies over pages 2 to
                    // 5 give 3 × 4 = 12 labels.
                    int totalCount = Math.Max(printTask.PrintCount, 1) * (endPageNumber - curPageNumber + 1);
                    TotalPageCount = totalCount;

                    int printCount = 0;
                    if (!printTask.IsChangePrint)
                    {
                        // Labels still to print: with 12 in total and 5 already printed,
                        // printCount is 7.
                        printCount = TotalPageCount - printTask.PrintedCount;
                    }
                    else
                    {
                        // A change-print job instead subtracts the sum of its per-page printed
                        // counts.
                        printCount = TotalPageCount - printTask.ChangePrintDics.Values.Sum();
                    }

                    // With 7 labels left, the bytes of "&TOTAL7&" are sent before any print data.
                    var totalCommandStr = string.Format("&TOTAL{0}&", printCount);
                    var totalCmd = GetAscIIBytesByString(totalCommandStr);
                    Send(totalCmd);

                    //正常情况下
                    if (!printTask.IsChangePrint)
                    {
                        // Only the bitmap for page 1 is rendered, and PrintWithCopy prints it
                        // printCount times.
                        printTask.PrintItem.Image = printTask.GetBitmap(1);
                        var error = PrintWithCopy(printTask.PrintItem, printCount);
                        if (error != PrinterError.NoError)
                        {
                            // Errors that IsEndPrintTask does not treat as final fall through to
                            // the progress loop below.
                            if (IsEndPrintTask(error, printTask))
                            {
                                printTask.PrinterError = error;
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                        }

                        // Progress advances one label every 3 seconds from a fixed sleep, not from
                        // printer replies; after each step the printer must still be ready and the
                        // task must not be cancelled.
                        for (int i = 0; i < printCount; i++)
                        {
                            Thread.Sleep(3000);
                            OnPrintProgressChanged(i + 1);

                            if (!WaitForPrinterReady(2500))
                            {
                                printTask.PrinterError = GetLastError();
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            // Cancellation is checked after the progress update, so the label just
                            // counted is already reported.
                            if (printTask.State == PrintTaskState.Canceled)
                            {
                                OnPrintTaskCancel(printTask);
                                return;
                            }
                        }
                        printTask.State = PrintTaskState.Completed;
                        OnPrintTaskCompleted(printTask);
                    }
                    else
                    {
                        //变更打印过
                        if (isContinue)
                        {
                            // Converts the resumed label count into a page number. With 3 copies
                            // and curCount 7: j = 2 and k = 1, so j becomes 3. With curCount 6: j
                            // = 2 and k = 0, so j also becomes 3. Both branches add one.
                            int i = printTask.PrintCount;
                            int j = curCount;
                            if (printTask.PrintCount > 1)
                            {
                                j = curCount / i;
                                int k = curCount % i;
                                if (k == 0)
                                {
                                    Utils.LogUtil.SystemInfo(string.Format("整除前:{0}", j));
                                    j += 1;
                                    Utils.LogUtil.SystemInfo(string.Format("整除后:{0}", j));
                                }
                                else
                                {
                                    j += 1;
                                    Utils.LogUtil.SystemInfo(string.Format("未整除后:{0}", j));
                                }
                                printTask.UpdatePageNumber(j);
                                Utils.LogUtil.SystemInfo(string.Format("printTask.CurrentPageNumber is {0}", printTask.CurrentPageNumber));
                            }
                            else
                            {
                                // With one copy per page the page number is the label count plus
                                // one, for example curCount 4 resumes at page 5.
                                printTask.UpdatePageNumber(curCount + 1);
                            }

                            // Labels already printed before the resume are removed from the count
                            // sent below, so 12 − 7 leaves 5.
                            printCount -= curCount;

                            needFillData = true;
                        }


                        // remainingCount keeps this sent count, because the sending thread later
                        // reuses printCount for the copies of each page.
                        var cmdStr = string.Format("&DB{0}&", printCount);
                        var cmd = GetAscIIBytesByString(cmdStr);
                        Send(cmd);
                        var remainingCount = printCount;
                        if (needFillData)
                        {
                            // Any earlier sending thread is stopped first, so only one thread
                            // sends data at a time.
                            CloseChangePrintThread();
                            // Sending runs on a thread from UIAction.STAAsync, kept in
                            // fillDataThread so that later resets can abort it.
                            fillDataThread = UIAction.STAAsync(() =>
                            {
                                // Starts at the task's current page, which a resume has just
                                // updated through UpdatePageNumber.
                                int startPageNum = printTask.CurrentPageNumber;
                                int pageNumberStart = startPageNum;
                                int pageNumberEnd = endPageNumber;
                                // Clearing dic keeps pages rendered for an earlier run from being
                                // sent again.
                                dic.Clear();
                                // Render task: stores the bytes of each page from the start page
                                // to the end page in dic in page order, pausing 10 ms between
                                // pages and stopping as soon as the task is cancelled.
                                var thread = Task.Factory.StartNew((() =>
                                {
                                    while (startPageNum <= pageNumberEnd)
                                    {
                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            return;
                                        }

                                        Thread.Sleep(10);
                                        byte[] data = GetPrintDataParallel(startPageNum, printTask);
                                        dic.AddOrUpdate(startPageNum, data, (key, oldValue) => data);
                                        startPageNum++;

                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            return;
                                        }
                                    }
                                }));


                                // Send loop: takes pages in order from dic as the render task
                                // stores them, sends them, and waits for the printer to catch up.
                                while (pageNumberStart <= pageNumberEnd)
                                {
                                    LogUtil.Info($"发打印指令前-当前页码-{pageNumberStart}");
                                    // While an error is recorded, the loop waits for the printer
                                    // to report ready again. It then polls &ZS& until the reply's
                                    // error byte equals 1, and only then clears LastError. If the
                                    // printer does not become ready, WaitForPrinterReady stores a
                                    // new error and the outer loop repeats.
                                    while (LastError.HasValue && LastError != PrinterError.NoError)
                                    {
                                        LogUtil.Info($"while 出现异常等待-{pageNumberStart}");
                                        Thread.Sleep(100);
                                        if (WaitForPrinterReady(2500))
                                        {
                                            if (printTask.State == PrintTaskState.Canceled)
                                            {
                                                OnPrintTaskCompleted(printTask);
                                                return;
                                            }

                                            // This inner loop also checks for cancellation.
                                            while (true)
                                            {
                                                if (printTask.State == PrintTaskState.Canceled)
                                                {
                                                    OnPrintTaskCompleted(printTask);
                                                    return;
                                                }
                                                // Item1 stays 0 for any reply that is not 8 bytes
                                                // with the expected header, so polling continues.
                                                var tuple = QueryPrintProgress();
                                                Thread.Sleep(100);
                                                if (tuple.Item1 == 1)
                                                {
                                                    printTask.State = PrintTaskState.Printing;
                                                    LastError = PrinterError.NoError;
                                                    break;
                                                }
                                            }
                                        }

                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            OnPrintTaskCompleted(printTask);
                                            return;
                                        }
                                    }

                                    if (printTask.State == PrintTaskState.Canceled)
                                    {
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }

                                    LogUtil.Info($"发打印指令后-获取数据前-{pageNumberStart}");

                                    #region 出出异常不打印

                                    // GetPrintDataParallel also sets Image under this lock on the
                                    // render task, so the lock keeps the two threads from
                                    // overwriting each other's bitmap mid-use.
                                    lock (printTask.PrintItem)
                                    {
                                        // The bitmap is set here so the null check and the RFID
                                        // content below refer to this page; the bytes actually
                                        // sent come from dic.
                                        printTask.PrintItem.Image = printTask.GetBitmap(pageNumberStart);
                                    }

                                    // From here printCount means copies per page, which the wait
                                    // condition below relies on.
                                    printCount = printTask.PrintCount;
                                    printTask.State = PrintTaskState.Printing;

                                    if (printTask.PrintItem.WriteRFID)
                                    {
                                        printTask.PrintItem.RFIDData =
                                            printTask.GetRFIDContent(pageNumberStart);
                                    }

                                    // A missing bitmap faults the job, except on a device that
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

                                    #endregion

                                    LogUtil.Info($"发打印指令后-获取数据中-{pageNumberStart}");

                                    PrinterError lastError = PrinterError.NoError;

                                    // CurrentPageIndex is the render task's latest page; while it
                                    // is still 1, the task shows DataProcessing for a 5-second
                                    // pause.
                                    if (CurrentPageIndex == 1)
                                    {
                                        printTask.State = PrintTaskState.DataProcessing;
                                        Thread.Sleep(5000);
                                        printTask.State = PrintTaskState.Printing;
                                    }

                                    byte[] data = null;
                                    // A page the render task has not stored yet is waited for while
                                    // the render task runs; if it ends without the page, the job faults.
                                    while (!dic.ContainsKey(pageNumberStart) && !thread.IsCompleted
                                        && printTask.State != PrintTaskState.Canceled)
                                    {
                                        Thread.Sleep(100);
                                    }
                                    if (printTask.State == PrintTaskState.Canceled)
                                    {
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                    // The page may still be absent if the render task stopped
                                    // early, and then the job faults.
                                    if (dic.ContainsKey(pageNumberStart))
                                    {
                                        data = dic[pageNumberStart];
                                    }
                                    else
                                    {
                                        LogUtil.Info($"{pageNumberStart}标签数据未生成,请检查！");
                                        printTask.State = PrintTaskState.Fault;
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }


                                    // Send returns the printer error for this write, and the
                                    // page's bytes are logged on failure.
                                    lastError = Send(data);

                                    LogUtil.Info($"发打印指令后-获取数据后-{pageNumberStart}");

                                    if (lastError != PrinterError.NoError)
                                    {
                                        LogUtil.Info($"发打印指令后---异常-{pageNumberStart}");
                                        LogUtil.Info("写---异常数据-" + BitConverter.ToString(data));
                                        //如果是缺少标签等错误 则直接失败退出
                                        if (IsEndPrintTask(lastError, printTask))
                                        {
                                            printTask.PrinterError = lastError;
                                            printTask.State = PrintTaskState.Fault;
                                            OnPrintTaskCompleted(printTask);
                                            return;
                                        }
                                    }
                                    // Readiness is checked only between pages; a failure here
                                    // marks the task as faulted but does not leave the loop.
                                    if (pageNumberStart < pageNumberEnd)
                                    {
                                        if (!WaitForPrinterReady(2500))
                                        {
                                            printTask.PrinterError = GetLastError();
                                            printTask.State = PrintTaskState.Fault;
                                        }
                                    }

                                    while (true)
                                    {
                                        // Each query refreshes printedPaged, which the condition
                                        // below reads; the returned tuple is not used.
                                        QueryPrintProgress();
                                        Thread.Sleep(100);
                                        // CurrentPageIndex is written by GetPrintDataParallel on
                                        // the render task, and printCount now holds copies per
                                        // page, so this waits until the printer's count is within
                                        // two labels of everything rendered from the range's first
                                        // page. With 3 copies, first page 1 and CurrentPageIndex 4
                                        // it waits for a printed count of at least 10.
                                        if ((CurrentPageIndex - curPageNumber + 1) * printCount - printedPaged <= 2)
                                            break;
                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            OnPrintTaskCompleted(printTask);
                                            return;
                                        }
                                    }

                                    // The page is recorded only after its wait ends.
                                    // OnPrintProgressChanged then stores the page number in
                                    // curCount.
                                    printTask.CurrentPageNumber = pageNumberStart;
                                    LogUtil.Info($"发打印指令后-当前页码-{pageNumberStart}");
                                    OnPrintProgressChanged(pageNumberStart);
                                    pageNumberStart++;
                                }

                                while (true)//打印结束检查切纸结束后,状态栏再改变打印完成状态
                                {
                                    // Item2 is the printer's own printed count, so the progress
                                    // shown switches from page numbers to labels.
                                    var queryResult = QueryPrintProgress();
                                    int result = queryResult.Item2;
                                    OnPrintProgressChanged(result);
                                    // The loop ends only when the printer's own count reaches
                                    // the count sent with &DB&, or on cancel.
                                    if (result >= remainingCount)
                                        break;
                                    Thread.Sleep(100);
                                    if (printTask.State == PrintTaskState.Canceled)
                                    {
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                }

                                // OnPrintTaskCompleted keeps Completed and resets the shared
                                // state; it is called from this thread, so CloseChangePrintThread
                                // only clears the reference here.
                                printTask.State = PrintTaskState.Completed;
                                OnPrintTaskCompleted(printTask);
                            });
                        }
                    }


                }
                catch (Exception ex)
                {
                    // Any exception is logged and marks the task as faulted; no completion
                    // callback or state reset runs from this handler.
                    LogUtil.Log(ex, "");
                    printTask.PrinterError = PrinterError.UnknowError;
                    printTask.State = PrintTaskState.Fault;
                }
            })
            {
                // As a background thread it does not keep the process alive after the application
                // exits.
                IsBackground = true,
                Priority = ThreadPriority.Highest,
                Name = "打印线程"
            };
            _printTaskThread.Start();
        }

        /// <summary>
        /// Always reports success and does no work.
        /// </summary>
        protected override void ProcessMessageLoop(out bool isSuccess)
        {
            isSuccess = true;
        }

        /// <summary>
        /// Runs on the render task. Setting CurrentPageIndex here is how the send loop learns how
        /// far rendering has got. The bitmap and its print bytes, with the task's copy count, are
        /// produced under the lock shared with the send loop.
        /// </summary>
        private byte[] GetPrintDataParallel(int pageNum, PrintTask printTask)
        {
            Utils.LogUtil.Info($"当前页码:{pageNum},当前线程:{Thread.CurrentThread.ManagedThreadId.ToString()}");
            int printCount = printTask.PrintCount;
            CurrentPageIndex = pageNum;
            lock (printTask.PrintItem)
            {
                printTask.PrintItem.Image = printTask.GetBitmap(pageNum);
                return GetPrintDataWithCopy(printTask.PrintItem, printCount);
            }
        }

        /// <summary>
        /// Sends &amp;ZS&amp; after waiting ReadTimeSpan. Only an 8-byte reply with 0x0C in byte 0
        /// and 0x42 in byte 2 is read. The count is little-endian in bytes 3 and 4, so 0x2C, 0x01
        /// gives 0x012C = 300. Any other reply returns (0, 0) and leaves printedPaged and IsRecover
        /// unchanged.
        /// </summary>
        private Tuple<int, int> QueryPrintProgress()
        {
            int errorCode = 0;
            int printStatus = 0;
            var cmdStr = "&ZS&";
            byte[] cmd = GetAscIIBytesByString(cmdStr);
            Thread.Sleep(ReadTimeSpan);//暂时加的
            var responseData2 = UsbDevice.WriteAndRead(cmd, 2000);
            if (responseData2 != null && responseData2.Length == 8)
            {
                if (responseData2[0] == 0x0C && responseData2[2] == 0x42)
                {
                    printStatus = (responseData2[4] << 8) | responseData2[3];
                    printedPaged = printStatus;
                    errorCode = responseData2[6];
                    IsRecover = responseData2[6] == 1;
                }
            }

            return Tuple.Create(errorCode, printStatus);
        }

        /// <summary>
        /// Each path through the loop body leaves it, so a single &amp;ER&amp; exchange (with its
        /// retries) decides the result. timeOut matters only when it is 0 or less, which skips the
        /// loop and reports Offlined.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 30000)
        {
            IsBusying = true;

            int curTimeOut = 0;
            byte[] getErrorCmd = GetAscIIBytesByString("&ER&");

            while (curTimeOut < timeOut)
            {
                // An offline printer returns false at once, leaving LastError as it was and
                // IsBusying true.
                if (State == PrinterState.Offline)
                    return false;
                curTimeOut += 10;
                Utils.LogUtil.Info("发送次数:1");
                byte[] getErrorResponse = UsbDevice.WriteAndRead(getErrorCmd, 2000);

                // Retries while the reply is not exactly 6 bytes, while trySendCount stays below
                // maxCount. With a maximum of 5, the sends at counts 2, 3 and 4 make four attempts
                // in all.
                var trySendCount = 2;
                var maxCount = GetMaxTryGetStateCount();
                if (getErrorResponse != null) LogUtil.Info(BitConverter.ToString(getErrorResponse)); else { LogUtil.Info("getErrorResponse为null"); }
                while ((getErrorResponse == null || getErrorResponse.Length != 6)
                    && trySendCount < maxCount)
                {
                    if (getErrorResponse != null) LogUtil.Info(BitConverter.ToString(getErrorResponse));
                    Utils.LogUtil.Info($"发送次数:{trySendCount}");
                    Thread.Sleep(10);
                    getErrorResponse = UsbDevice.WriteAndRead(getErrorCmd, 2000);
                    trySendCount++;

                }

                // A missing reply or one shorter than 5 bytes leaves the loop and ends in the
                // Offlined branch below.
                if (getErrorResponse == null || getErrorResponse.Length < 5)
                    break;

                // A reply starting 0x0D with 'c' in byte 2 carries its status in byte 4, which is
                // mapped through GetError; the result is ready only for NoError.
                if (getErrorResponse[0] == 0x0d && getErrorResponse[2] == 'c')
                {
                    LastError = GetError(getErrorResponse[4]);
                    IsBusying = false;
                    return LastError == PrinterError.NoError;
                }

                // A reply long enough but with a different header counts as ready and leaves
                // LastError unchanged.
                IsBusying = false;
                return true;
            }
            Utils.LogUtil.Debug("超时--打印机离线");
            LastError = PrinterError.Offlined;
            IsBusying = false;
            return false;
        }
        private bool IsBusying = true;
        /// <summary>
        /// Maps page number to print bytes. The render task writes it and the send loop reads it,
        /// so it is a concurrent dictionary.
        /// </summary>
        private ConcurrentDictionary<int, byte[]> dic = new ConcurrentDictionary<int, byte[]>();

        /// <summary>
        /// Stores the value in curCount and forwards it to the current task. It also sets
        /// PrintedPageCount on DataContext through reflection, but only when that property exists
        /// and is writable; otherwise nothing is written.
        /// </summary>
        private void OnPrintProgressChanged(int printCount)
        {
            curCount = printCount;
            Utils.LogUtil.SystemInfo(string.Format("printCount is:{0}", printCount));
            if (CurrentPrintTask != null)
            {
                CurrentPrintTask.UpdateProgress(printCount);
            }
            if (DataContext != null)
            {
                var pro = DataContext.GetType().GetProperty("PrintedPageCount");
                if ((pro != null) && (pro.CanWrite))
                {
                    pro.SetValue(DataContext, printCount, null);
                }
            }
        }

        /// <summary>
        /// Called from the sending thread itself, as happens when that thread finishes a job, it
        /// only drops the reference, since aborting the current thread would end it before the
        /// completion work finished.
        /// </summary>
        private void CloseChangePrintThread()
        {
            if (fillDataThread == Thread.CurrentThread)
            {
                fillDataThread = null;
                return;
            }
            if (fillDataThread != null)
            {
                try
                {
                    if (fillDataThread.IsAlive)
                    {
                        // Where Thread.Abort is not supported it throws, and the catch then joins,
                        // waiting for the thread to end by itself.
                        fillDataThread.Abort();
                    }
                }
                catch
                {
                    fillDataThread.Join();
                }
                finally
                {
                    fillDataThread = null;
                }
            }
        }

        protected override void OnPrintTaskFault(PrintTask printTask)
        {
        }

        /// <summary>
        /// The stop command goes to the printer before the local threads and counters are reset.
        /// Unlike completion, this also empties the whole PrintTaskList, not just this task.
        /// </summary>
        protected override void OnPrintTaskCancel(PrintTask printTask)
        {
            var string1 = "&ZZ&";
            var stop = GetAscIIBytesByString(string1);
            Send(stop);
            StopMessageLoop();
            CloseChangePrintThread();
            needFillData = true;
            isContinue = false;
            pageDatas.Clear();
            printTask.ChangePrintDics.Clear();
            curCount = 0;
            PrintTaskList.Clear();

        }

        /// <summary>
        /// Both flags are set before ExecutePrintTask, and curCount is left as it was, so the
        /// change-print path can resume from it.
        /// </summary>
        public override void ContinueTask(PrintTask printTask)
        {
            needFillData = true;
            isContinue = true;
            ExecutePrintTask(printTask);
        }

        /// <summary>
        /// The state is set to Completed last unless it is Fault, so a Canceled state set before
        /// this call is replaced. The stop command is sent only for a cancelled task.
        /// </summary>
        protected override void OnPrintTaskCompleted(PrintTask printTask)
        {
            if (printTask.State == PrintTaskState.Canceled)
            {
                var string1 = "&ZZ&";
                var stop = GetAscIIBytesByString(string1);
                Send(stop);
            }
            // Same reset as OnPrintTaskCancel, except that the queued task list is left alone.
            StopMessageLoop();
            CloseChangePrintThread();
            curCount = 0;
            isContinue = false;
            needFillData = true;
            pageDatas.Clear();
            printTask.ChangePrintDics.Clear();

            if (printTask.State != PrintTaskState.Fault)
            {
                printTask.State = PrintTaskState.Completed;
            }
        }


        /// <summary>
        /// Maps the status byte of an &amp;ER&amp; reply. Both 7 and 0x3F give OutOfCarbonRibbon,
        /// and any code not listed gives UnknowError.
        /// </summary>
        private PrinterError GetError(int errorCode)
        {
            switch (errorCode)
            {
                case 0:
                    return PrinterError.NoError;
                case 1:
                    Utils.LogUtil.Debug("查找离线问题");
                    return PrinterError.Offlined;
                case 2:
                    return PrinterError.OutOfPaper;
                case 3:
                    return PrinterError.LidOpened;
                case 4:
                    return PrinterError.PrinterEngineError;
                case 5:
                    return PrinterError.Overheated;
                case 6:
                    return PrinterError.RibbonException;
                case 7:
                    return PrinterError.OutOfCarbonRibbon;
                case 8:
                    return PrinterError.CutFailed;
                case 0x3B:
                    return PrinterError.UnidentifiedRibbon;
                case 0x3C:
                    return PrinterError.PaperUnidentified;
                case 0x3D:
                    return PrinterError.RibbonError;
                case 0x3E:
                    return PrinterError.StickerError;
                case 0x3F:
                    return PrinterError.OutOfCarbonRibbon;
                case 0x40:
                    return PrinterError.OutOfSticker;
                default:
                    return PrinterError.UnknowError;
            }
        }
    }
}
