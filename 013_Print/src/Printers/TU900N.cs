/*
 * Drives a USB label printer with ASCII commands wrapped in ampersands: &ER& returns an error
 * code, &ZS& a finished count, and &TOTAL&, &DB& and &ZZ& frame a job. ExecutePrintTask runs each
 * task on a background thread. A plain job sends one image with a copy count and reports progress
 * on a timer. A change-print job starts a fill thread, where a builder task renders pages into dic
 * while a sender loop waits for each page, sends it and polls &ZS&. curCount and isContinue carry
 * progress for ContinueTask until completion or cancel resets them.
 */
using Carving;
using Common;
using Common.Apps;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using USB;
using Utils;

namespace Print.Printers
{
    /// <summary>
    /// 标牌机TU900N 见TSPL_TSC_prog_201706-2-X1.3.1.7
    /// </summary>
    public class TU900N : T3300
    {
        /// <summary>
        /// Thread started through UIAction.STAAsync that sends change-print pages;
        /// CloseChangePrintThread stops it and clears the reference before a new one is started.
        /// </summary>
        private Thread fillDataThread = null;
        protected USBListener _usbListener = null;
        /// <summary>
        /// Last count passed to OnPrintProgressChanged; ExecutePrintTask uses it to pick the resume
        /// page when isContinue is set, and it resets to 0 on completion, cancel and DoSomething.
        /// </summary>
        private int curCount = 0;
        /// <summary>
        /// Gates starting the fill thread in change-print mode; every assignment shown sets it to
        /// true.
        /// </summary>
        private bool needFillData = true;
        /// <summary>
        /// Set only by ContinueTask and cleared on completion or cancel; while set, the
        /// change-print path advances the task's page number and subtracts curCount from the count
        /// to print.
        /// </summary>
        private bool isContinue = false;
        /// <summary>
        /// Holds whether byte 6 of the last valid &amp;ZS&amp; reply was 1.
        /// </summary>
        private bool IsRecover = false;
        private Queue<byte[]> pageDatas = new Queue<byte[]>();
        /// <summary>
        /// True while WaitForPrinterReady is polling and set false on each of its return paths.
        /// </summary>
        private bool IsBusying = true;
        /// <summary>
        /// Page number to ready-to-send command bytes, filled by the builder task ahead of the
        /// sender loop, which polls until its page key appears. It is cleared at the start of each
        /// fill run so pages from an earlier run are not sent.
        /// </summary>
        private ConcurrentDictionary<int, byte[]> dic = new ConcurrentDictionary<int, byte[]>();
        public TU900N(string vPath) : base(vPath)
        {
         
        }
        /// <summary>
        /// Finished count from the last valid &amp;ZS&amp; reply; the per-page loop compares it
        /// against pages sent times copies per page.
        /// </summary>
        private int printedPaged = 0;
        /// <summary>
        /// Base defaults run first so the name, timing and width set here replace whatever it
        /// assigned.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "TU900N";
            EnabledDefaultName = true;
            PrintTimeSpan = 100;
            // This goes to the inherited setter, but the getter override below returns 301
            // whatever was stored.
            MaxPrintWidth = 301;
            IconPath = "pack://application:,,,/Print;component/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "TU900N.png", "App", true);
        }

        /// <summary>
        /// Always reads as 301, independent of any value assigned to the property.
        /// </summary>
        public override double MaxPrintWidth
        {
            get
            {
                return 301;
            }
        }
        /// <summary>
        /// Resets change-print state before a task: stops any fill thread, re-arms needFillData,
        /// zeroes the progress count and clears the task's ChangePrintDics.
        /// </summary>
        protected override void DoSomething(PrintTask printTask)
        {
            CloseChangePrintThread();
            needFillData = true;
            curCount = 0;
            printTask.ChangePrintDics.Clear();
        }

        /// <summary>
        /// Takes the task off PrintTaskList, marks task and printer as printing, and does the
        /// actual work on a background thread, so the caller returns at once.
        /// </summary>
        protected override void ExecutePrintTask(PrintTask printTask)
        {
            PrintTaskList.Remove(printTask);
            printTask.State = PrintTaskState.Printing;
            State = PrinterState.Printing;
            this._printTaskThread = new System.Threading.Thread(() =>
            {
                try
                {

                    int curPrintedCount = printTask.PrintedCount;//当前已打印的数量
                    Initalize(1);

                    // If the printer is not ready at this check, the task faults before anything
                    // is sent.
                    if (!WaitForPrinterReady(2500))
                    {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        OnPrintTaskCompleted(printTask);
                        return;
                    }
                    // Without both page bounds, the job is a single page numbered 1.
                    int startPageNumber = 1;
                    int endPageNumber = 1;
                    if (printTask.PrintItem.StartPageNumber.HasValue && printTask.PrintItem.EndPageNumber.HasValue)
                    {
                        startPageNumber = printTask.PrintItem.StartPageNumber.Value;
                        endPageNumber = printTask.PrintItem.EndPageNumber.Value;
                        curPrintedCount = printTask.PrintCount * (printTask.CurrentPageNumber - startPageNumber) + printTask.PrintedCount;
                    }

                    // Copies per page times pages in range, with a copy count below 1 treated as
                    // 1; for example, PrintCount 3 over pages 2 to 5 gives 3 × 4 = 12.
                    var totalPageCount = Math.Max(printTask.PrintCount, 1) * (endPageNumber - startPageNumber + 1);
                    TotalPageCount = totalPageCount;
                    var printCount = 0;
                    // Pages still owed. For a plain job this is the total minus PrintedCount; for
                    // a change-print job it is the total minus the sum of ChangePrintDics values.
                    // For example, 12 total with 5 done leaves 7.
                    if (!printTask.IsChangePrint)
                    {
                        printCount = TotalPageCount - printTask.PrintedCount;
                    }
                    else
                    {
                        printCount = TotalPageCount - printTask.ChangePrintDics.Values.Sum();
                    }
                    // The printer receives the remaining count before any page data is sent.
                    var totalCmd = string.Format("&TOTAL{0}&", printCount);
                    var totalData = GetAscIIBytesByString(totalCmd);
                    Send(totalData);
                    //没换料直接按打印机打印，速度更快，机器响应更快
                    if (!printTask.IsChangePrint)
                    {
                        // Only page 1's image is rendered; the printer repeats it printCount times
                        // from this single send.
                        printTask.PrintItem.Image = printTask.GetBitmap(1);
                        var error = PrintWithCopy(printTask.PrintItem, printCount);
                        if (error != PrinterError.NoError)
                        {
                            // Errors that IsEndPrintTask does not treat as fatal are passed over,
                            // and the timed loop below still runs.
                            if (IsEndPrintTask(error, printTask))
                            {
                                printTask.PrinterError = error;
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                        }

                        // Progress here is timed, not queried. Each copy is assumed to take 3
                        // seconds, so 7 copies report 1 through 7 over at least 21 seconds, with
                        // readiness and cancel checked after each step.
                        for (int i = 0; i < printCount; i++)
                        {
                            System.Threading.Thread.Sleep(3000);
                            OnPrintProgressChanged(i + 1);
                            if (!WaitForPrinterReady(2500))
                            {
                                printTask.PrinterError = GetLastError();
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            if (printTask.State == PrintTaskState.Canceled)
                            {
                                OnPrintTaskCancel(printTask);
                                return;
                            }
                        }
                        printTask.State = PrintTaskState.Completed;
                        OnPrintTaskCompleted(printTask);
                    }
                    //换料模式则每个数据单独拼接发送，可提前更改部份数据，提前进入打印准备状态，响应更快
                    else
                    {
                        // Resume path after ContinueTask, working from curCount, the last reported
                        // count; completion and cancel reset that count to 0.
                        if (isContinue)
                        {
                            var eachPrintCount = printTask.PrintCount;
                            var totalPrintedCount = curCount;
                            // With one copy per page the resume page is the start page plus the
                            // copy count done.
                            if (printTask.PrintCount > 1)
                            {
                                // E.g. from start page 1, PrintCount 3 and curCount 7 gives 7/3 = 2,
                                // remainder 1, so page 3. curCount 6 also gives 3, since both
                                // branches add one.
                                int addPage = totalPrintedCount / eachPrintCount + startPageNumber - 1;
                                int remainer = totalPrintedCount % eachPrintCount;
                                if (remainer == 0)
                                {
                                    LogUtil.SystemInfo("整除前:"+ addPage);
                                    addPage++;
                                    LogUtil.SystemInfo("整除后:" + addPage);
                                }
                                else
                                {
                                    addPage++;
                                    LogUtil.SystemInfo("未整除后:" + addPage);
                                }
                                printTask.UpdatePageNumber(addPage);
                                LogUtil.SystemInfo(string.Format("printTask.CurrentPageNumber is {0}", printTask.CurrentPageNumber));
                            }
                            else
                                printTask.UpdatePageNumber(startPageNumber + curCount);
                            // Copies already finished are removed from the count sent with &DB&;
                            // for example, 12 owed with curCount 7 sends 5.
                            printCount = printCount - curCount;
                            needFillData = true;
                        }
                        // &DB& carries this run's count. remainingCount keeps that value for the
                        // final completion wait, because printCount is reassigned to copies per
                        // page inside the sender.
                        var dbCmd = string.Format("&DB{0}&", printCount);
                        var dbData = GetAscIIBytesByString(dbCmd);
                        Send(dbData);
                        var remainingCount = printCount;
                        if (needFillData)
                        {
                            // Any earlier fill thread is stopped so it is not left running beside
                            // the new one.
                            CloseChangePrintThread();
                            fillDataThread = UIAction.STAAsync(() =>
                            {
                                #region 构建数据

                                // Sending begins at the task's current page, which the resume
                                // branch above may have advanced.
                                var startPageNum = printTask.CurrentPageNumber;//当前正在打印的页码及开始打印的页码
                                int tempPageNum = startPageNum;//遍历用的当前页码
                                int endPageNum = endPageNumber;//结束打印的页码
                                dic.Clear();
                                // The builder task renders pages from the start page through
                                // endPageNumber into dic, one at a time, and stops early if the
                                // task is cancelled. It runs alongside the sender loop below,
                                // which only waits when it gets ahead of the builder.
                                var tasks = Task.Factory.StartNew(() =>
                                {
                                    while (tempPageNum <= endPageNumber)
                                    {
                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            return;
                                        }
                                        System.Threading.Thread.Sleep(10);//稍微歇会，避免抢占主线程
                                        var data = GetPrintDataParallel(tempPageNum, printTask);
                                        // AddOrUpdate replaces any existing entry for the page
                                        // instead of throwing on a duplicate key.
                                        dic.AddOrUpdate(tempPageNum, data, (key, oldValue) => data);
                                        tempPageNum++;//继续构建
                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            return;
                                        }
                                    }

                                });
                                #endregion
                                // Counts pages sent in this run, starting at 1; times × copies per
                                // page is the cumulative number of labels expected, which
                                // throttles sending.
                                int times = 1;//发送次数
                                while (startPageNum <= endPageNumber)
                                {
                                    LogUtil.Info(string.Format("发打印指令前-当前页码-{0}", startPageNum));
                                    // Holds the next page while the last status check reported an
                                    // error, re-checking every 200 ms with a status query, and
                                    // finishes the task if it is cancelled meanwhile.
                                    while (LastError != null && LastError != PrinterError.NoError)
                                    {
                                        LogUtil.Info($"while 出现异常等待-{startPageNum}");
                                        System.Threading.Thread.Sleep(200);
                                        if (WaitForPrinterReady(2500))
                                        {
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
                                       
                                    }
                                    if (printTask.State == PrintTaskState.Canceled)
                                    {
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                    LogUtil.Info($"发打印指令后-获取数据前-{startPageNum}");
                                    // PrintItem is shared with the builder task, which also swaps
                                    // Image under this same lock.
                                    lock (printTask.PrintItem)
                                    {
                                        printTask.PrintItem.Image = printTask.GetBitmap(startPageNum);
                                    }
                                    // From here on, printCount means copies per page, as used in
                                    // the throttle check below.
                                    printCount = printTask.PrintCount;
                                    printTask.State = PrintTaskState.Printing;
                                    if (printTask.PrintItem.WriteRFID)
                                    {
                                        printTask.PrintItem.RFIDData = printTask.GetRFIDContent(startPageNum);
                                    }
                                    // A missing image faults the task, except on devices
                                    // implementing ICarvingDevice.
                                    if (printTask.PrintItem.Image == null && !(this is Print.Carving.ICarvingDevice))
                                    {
                                        if (printTask.State == PrintTaskState.Printing)
                                        {
                                            printTask.PrinterError = PrinterError.UnknowError;
                                            printTask.State = PrintTaskState.Fault;
                                            OnPrintTaskCompleted(printTask);
                                            return;
                                        }
                                    }
                                    LogUtil.Info($"发打印指令后-获取数据中-{startPageNum}");
                                    PrinterError error1 = PrinterError.NoError;
                                    byte[] data1 = null;
                                    // Blocks, polling every 500 ms and showing DataProcessing,
                                    // until the builder has produced this page.
                                    while (!dic.ContainsKey(startPageNum))
                                    {
                                        printTask.State = PrintTaskState.DataProcessing;
                                        System.Threading.Thread.Sleep(500);
                                    }
                                    printTask.State = PrintTaskState.Printing;
                                    data1 = dic[startPageNum];
                                    error1 = Send(data1);

                                    // Send errors on which IsEndPrintTask does not end the task
                                    // are passed over.
                                    if (error1 != PrinterError.NoError)
                                    {
                                        LogUtil.Info($"发打印指令后---异常-{startPageNum}");
                                        if (IsEndPrintTask(error1, printTask))
                                        {
                                            printTask.PrinterError = error1;
                                            printTask.State = PrintTaskState.Fault;
                                            OnPrintTaskCompleted(printTask);
                                            return;
                                        }
                                    }
                                    if (startPageNum < endPageNumber)//最后一张等上面的while循环，等打印完成
                                    {
                                        // For every page but the last, a failed readiness check
                                        // marks the task faulted but the loop continues. The
                                        // LastError set by that check is what the wait at the top
                                        // of the next page watches.
                                        if (!WaitForPrinterReady(2500))
                                        {
                                            printTask.PrinterError = GetLastError();
                                            printTask.State = PrintTaskState.Fault;
                                        }
                                    }
                                    // Polls &ZS& until the printer is within two labels of all
                                    // labels sent so far. For example, with 3 copies per page on
                                    // the third page it expects 9, so it waits for a finished
                                    // count of at least 7.
                                    while (true)
                                    {

                                        var printStatus = QueryPrintProgress();

                                        Thread.Sleep(100);
                                        OnPrintProgressChanged(printStatus.Item2);
                                        if ((times * printCount - printedPaged) <= 2)
                                        {
                                            break;
                                        }
                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            OnPrintTaskCompleted(printTask);
                                            return;
                                        }
                                    }

                                    // Records the sent page as the task's current page before
                                    // moving on to the next.
                                    printTask.CurrentPageNumber = startPageNum;
                                    startPageNum++;
                                    times++;
                                }
                                // After the last page, waits until the printer's finished count
                                // reaches the count sent with &DB&.
                                while (true)
                                {

                                    var printStatus = QueryPrintProgress();
                                    var finishCount = printStatus.Item2;
                                    OnPrintProgressChanged(finishCount);
                                    if (finishCount >= remainingCount)
                                    {
                                        break;
                                    }
                                    Thread.Sleep(100);
                                    if (printTask.State == PrintTaskState.Canceled)
                                    {
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                }
                                // Reaching here means every page was sent and the printer reported
                                // at least the full count.
                                printTask.State = PrintTaskState.Completed;
                                OnPrintTaskCompleted(printTask);
                            });
                        }
                    }


                }
                catch (Exception e)
                {
                    // Only exceptions thrown on this print thread land here, since the fill
                    // thread's body runs on its own thread. The task is marked faulted without
                    // OnPrintTaskCompleted being called.
                    LogUtil.Log(e);
                    printTask.PrinterError = PrinterError.UnknowError;
                    printTask.State = PrintTaskState.Fault;
                }
            });
            // Runs as a background thread at highest priority, so it does not keep the process
            // alive.
            this._printTaskThread.IsBackground = true;
            this._printTaskThread.Priority = ThreadPriority.Highest;
            this._printTaskThread.Name = "打印线程";
            this._printTaskThread.Start();
        }

        protected override void ProcessMessageLoop(out bool isSuccess)
        {
            // Reports success without doing any work; this class gets its progress from &ZS&
            // polling instead.
            isSuccess = true;
        }
        /// <summary>
        /// Renders one page and builds its bytes under a single lock on PrintItem, so the bytes
        /// come from the Image set here and not one the sender swapped in.
        /// </summary>
        private byte[] GetPrintDataParallel(int pageNum,PrintTask printTask)
        {
            LogUtil.Info($"当前页码:{pageNum},当前线程:{Thread.CurrentThread.ManagedThreadId.ToString()}");
            int printCount = printTask.PrintCount;
            lock (printTask.PrintItem)
            {
                printTask.PrintItem.Image = printTask.GetBitmap(pageNum);
                return GetPrintDataWithCopy(printTask.PrintItem, printCount);
            }
        }
        /// <summary>
        /// 返回元组，item1为查询结果，true正确
        /// item2为当前完成数量
        /// </summary>
        /// <returns></returns>
        private Tuple<int, int> QueryPrintProgress()
        {
            int isSuccess = 0;
            int printedCount = 0;
            var totalCmd = $"&ZS&";
            var totalData = GetAscIIBytesByString(totalCmd);
            // Waits ReadTimeSpan before each query, which paces the polling loops that call this.
            Thread.Sleep(ReadTimeSpan);
            var result = UsbDevice.WriteAndRead(totalData, 2000);
            // A valid reply is 8 bytes with 12 in byte 0 and 0x42 in byte 2. Anything else returns
            // (0, 0) and leaves printedPaged unchanged, and callers then report a count of 0.
            if (result != null && result.Length == 8)
            {
                if (result[0] == 12 && result[2] == 0x42)
                {
                    // The finished count is 16-bit little-endian from byte 3 (low) and byte 4
                    // (high); for example, 0x2C and 0x01 give 300.
                    printedCount = printedPaged = result[4] << 8 | result[3];
                    isSuccess = result[6];
                    IsRecover = result[6] == 1 ? true : false;//打印头是否回缩释放蜡带
                }
            }
            return Tuple.Create<int, int>(isSuccess, printedCount);
        }

        /// <summary>
        /// '//判断打印机是否处于可以打印的状态
        /// </summary>
        /// <returns></returns>
        public override bool WaitForPrinterReady(int timeOut = 30000)
        {
            IsBusying = true;
            int repeatTimes = 0;
            var startErCmd = GetAscIIBytesByString("&ER&");
            // Every path through the body returns, so this runs at most one pass; timeOut only
            // matters when it is 0 or less, which skips straight to the Offlined result.
            while (repeatTimes < timeOut)
            {
                if (State == PrinterState.Offline)
                {
                    return false;
                }
                repeatTimes += 10;
                LogUtil.Info("发送次数:1");
                // The first &ER& send counts as attempt 1, which is why times starts at 2.
                var getErrorResponse = UsbDevice.WriteAndRead(startErCmd, 2000);
                int times = 2;
                int maxtimes = GetMaxTryGetStateCount();
                if (getErrorResponse != null)
                    LogUtil.Info(BitConverter.ToString(getErrorResponse));
                else
                {
                    LogUtil.Info("getErrorResponse为null");
                }

                // Re-sends &ER& until a 6-byte reply arrives or times reaches maxtimes; for
                // example, maxtimes 5 allows 4 sends in all.
                while ((getErrorResponse == null || getErrorResponse.Length != 6) && times < maxtimes)
                {
                    if (getErrorResponse != null) LogUtil.Info(BitConverter.ToString(getErrorResponse));
                    LogUtil.Info($"发送次数:{times}");
                    Thread.Sleep(10);
                    getErrorResponse = UsbDevice.WriteAndRead(startErCmd, 2000);

                    times++;
                }
                // A reply of at least 5 bytes with 13 in byte 0 and 0x63 in byte 2 carries the
                // error code in byte 4; the printer counts as ready only when that code maps to
                // NoError.
                if (getErrorResponse != null && getErrorResponse.Length > 4 && getErrorResponse[0] == 13 && getErrorResponse[2] == 0x63)
                {
                    LastError = GetError(getErrorResponse[4]);
                    IsBusying = false;
                    return LastError == PrinterError.NoError && LastError != null;
                }
                else
                {
                    // No reply, or an unrecognized one, is treated as ready and leaves LastError
                    // unchanged.
                    IsBusying = false;
                    return true;
                }
            }
            LogUtil.Debug("超时--打印机离线");
            LastError = PrinterError.Offlined;
            IsBusying = false;
            return false;
        }

        /// <summary>
        /// 打印机进度发生改变时触发，进度值已将结果值修复完成
        /// </summary>
        /// <returns></returns>
        private void OnPrintProgressChanged(int printCount)
        {

            // curCount feeds the resume calculation in ExecutePrintTask.
            curCount = printCount;
            LogUtil.SystemInfo($"printCount is:{printCount}");
            if (CurrentPrintTask != null)
            {
                CurrentPrintTask.UpdateProgress(printCount);
            }
            if (DataContext != null)
            {
                // The DataContext is updated by reflection: only a writable PrintedPageCount
                // property is set, and it must accept an int value.
                var propertyInfo = DataContext.GetType().GetProperty("PrintedPageCount");
                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    propertyInfo.SetValue(DataContext, printCount, null);
                }
            }
        }


        /// <summary>
        /// 关闭填充数据的线程
        /// </summary>
        private void CloseChangePrintThread()
        {
            if (fillDataThread != null)
            {
                try
                {
                    // The current-thread check lets OnPrintTaskCompleted run from inside the fill
                    // thread without aborting the thread that called it.
                    if (fillDataThread.IsAlive && fillDataThread != Thread.CurrentThread)
                    {
                        fillDataThread.Abort();
                    }
                }
                catch
                {
                    // If Abort throws, this waits for the thread to end on its own instead.
                    fillDataThread.Join();
                }
                finally
                {
                    // The reference is dropped in every case so the next run starts a fresh
                    // thread.
                    fillDataThread = null;
                }
            }
        }

        /// <summary>
        /// Overrides the inherited fault handler with no action.
        /// </summary>
        protected override void OnPrintTaskFault(PrintTask printTask)
        {

        }
        protected override void OnPrintTaskCancel(PrintTask printTask)
        {
            // &ZZ& goes to the printer first, then local state is reset the same way as in
            // OnPrintTaskCompleted.
            var canJobCmd = GetAscIIBytesByString($"&ZZ&");
            Send(canJobCmd);
            StopMessageLoop();
            CloseChangePrintThread();
            needFillData = true;
            isContinue = false;
            pageDatas.Clear();
            printTask.ChangePrintDics.Clear();
            curCount = 0;
            // Clears every queued task, not only this one.
            PrintTaskList.Clear();
        }

        /// <summary>
        /// 继续执行某个任务
        /// </summary>
        /// <param name="printTask"></param>
        public override void ContinueTask(PrintTask printTask)
        {
            // Both flags must be set before ExecutePrintTask so the change-print path takes the
            // resume branch and restarts the fill thread; a plain job ignores isContinue.
            needFillData = true;
            isContinue = true;
            ExecutePrintTask(printTask);
        }
        protected override void OnPrintTaskCompleted(PrintTask printTask)
        {
            // Also reached for faulted and cancelled tasks; &ZZ& goes out only for cancelled ones,
            // and the state ends as Completed unless the task faulted.
            if (printTask.State == PrintTaskState.Canceled)
            {
                var data = GetAscIIBytesByString("&ZZ&");
                Send(data);
            }

            // Stops the fill thread unless this call is running on it, and clears progress and
            // resume flags so the next ExecutePrintTask starts without a resume.
            StopMessageLoop();
            CloseChangePrintThread();
            curCount = 0;
            isContinue = false;
            needFillData = true;
            pageDatas.Clear();
            printTask.ChangePrintDics.Clear();
            if (printTask.State != PrintTaskState.Fault)
                printTask.State = PrintTaskState.Completed;
        }
        private PrinterError GetError(int errorCode)
        {
            // Maps the error byte of an &ER& reply; codes 7 and 63 both map to OutOfCarbonRibbon,
            // and any unlisted code gives UnknowError.
            switch (errorCode)
            {
                case 0:
                    return PrinterError.NoError;
                case 1:
                    LogUtil.Debug("查找离线问题");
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
                case 59:
                    return PrinterError.UnidentifiedRibbon;
                case 60:
                    return PrinterError.PaperUnidentified;
                case 61:
                    return PrinterError.RibbonError;
                case 62:
                    return PrinterError.StickerError;
                case 63:
                    return PrinterError.OutOfCarbonRibbon;
                case 64:
                    return PrinterError.OutOfSticker;
            }

            return PrinterError.UnknowError;
        }
    }
}
