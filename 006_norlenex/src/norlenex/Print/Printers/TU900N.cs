/*
 * Drives a TU900N printer over USB by sending ASCII command strings and polling the replies, on
 * top of the T3300 base class. ExecutePrintTask runs each task on its own background thread. A
 * normal task sends one page image with a copy count, then polls until the printed count reaches
 * the total. A change-print task renders every page on a worker task into a concurrent dictionary,
 * while a UI-thread action sends the pages in order and holds back when the printer falls behind.
 * The fields curCount, printedPaged, isContinue, needFillData and dic are shared across these
 * paths and are reset by the completion and cancel handlers.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using norlenex.USB;
using norlenex.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace norlenex.Print.Printers
{
    public class TU900N : T3300
    {
        public TU900N(string vid, string pid) : base(vid, pid)
        {

        }

        /// <summary>
        /// Calls the base first so that the TU900N values set below replace whatever T3300 sets.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.DefaultName = "TU900N";
            this.EnabledDefaultName = true;
            this.PrintTimeSpan = 100;
            this.MaxPrintWidth = 301;
            this.IconPath = $"avares://norlenex.Print/{AppResHelper.CombinePathWithAttachAppCode("Images/", "TU900N.png", "App", true)}";
        }

        /// <summary>
        /// Resets the change-print state: stops any fill thread, marks data for refilling, zeroes
        /// the copy counter and empties the task's ChangePrintDics.
        /// </summary>
        protected override void DoSomething(PrintTask printTask)
        {
            this.CloseChangePrintThread();
            this.needFillData = true;
            this.curCount = 0;
            printTask.ChangePrintDics.Clear();
        }

        /// <summary>
        /// Takes the task off the queue before starting so it is not picked up again, sets task and
        /// printer state, then returns at once while a dedicated thread does the work.
        /// </summary>
        protected override void ExecutePrintTask(PrintTask printTask)
        {
            this.PrintTaskList.Remove(printTask);
            printTask.State = PrintTaskState.Printing;
            this.State = PrinterState.Printing;
            this.LastError = PrinterError.NoError;
            this._printTaskThread = new Thread(() =>
            {
                try
                {
                    int printedCount = printTask.PrintedCount;
                    this.printedPaged = 0;
                    this.Initalize(1);
                    // With isTaskStart true, a busy printer makes this return false and leaves
                    // IsBusying set, which is how the task is marked PrinterBusy instead of Fault.
                    if (!this.WaitForPrinterReady(true, 2500))
                    {
                        if (this.IsBusying)
                        {
                            printTask.State = PrintTaskState.PrinterBusy;
                        }
                        else
                        {
                            printTask.PrinterError = GetLastError();
                            printTask.State = PrintTaskState.Fault;
                        }
                        return;
                    }
                    // With no page range on the item, the task is treated as the single page 1.
                    int startPageN = 1;
                    int endPageNumber = 1;
                    if (printTask.PrintItem.StartPageNumber != null && printTask.PrintItem.EndPageNumber != null)
                    {
                        startPageN = printTask.PrintItem.StartPageNumber.Value;
                        endPageNumber = printTask.PrintItem.EndPageNumber.Value;
                        printedCount = printTask.PrintCount * (printTask.CurrentPageNumber - startPageN) + printTask.PrintedCount;
                    }
                    // A PrintCount of 0 counts as 1. For example, 3 copies of pages 2 to 5 gives 3
                    // * 4 = 12.
                    int totalPageCount = Math.Max(printTask.PrintCount, 1) * (endPageNumber - startPageN + 1);
                    TotalPageCount = totalPageCount;
                    int printCount = 0;
                    //此处代表没有fillData，属于正常打印
                    if (!printTask.IsChangePrint)
                    {
                        // Example: a total of 12 with 5 already printed leaves 7 to send.
                        printCount = TotalPageCount - printTask.PrintedCount;
                    }
                    else 
                    {
                        printCount = TotalPageCount - printTask.ChangePrintDics.Values.Sum();
                    }
                    // The remaining count goes out before any image data, so for 7 the device gets
                    // "&TOTAL7&".
                    byte[] startData = GetAscIIBytesByString($"&TOTAL{printCount}&");
                    this.Send(startData);
                    if (!printTask.IsChangePrint)
                    {
                        // Only page 1 is rendered here, and PrintWithCopy sends it with the copy
                        // count.
                        printTask.PrintItem.Image = printTask.GetBitmap(1);
                        PrinterError error = this.PrintWithCopy(printTask.PrintItem, printCount);
                        // A send error ends the task only when IsEndPrintTask agrees; otherwise
                        // polling goes on.
                        if (error != PrinterError.NoError && this.IsEndPrintTask(error, printTask))
                        {
                            printTask.PrinterError = error;
                            printTask.State = PrintTaskState.Fault;
                            OnPrintTaskCompleted(printTask);
                            return;
                        }
                        // QueryPrintProgress updates printedPaged from the device reply each
                        // second. A failed readiness check marks the task Fault but does not leave
                        // the loop; only cancellation or reaching the count does.
                        while (this.printedPaged < printCount)
                        {
                            this.QueryPrintProgress();
                            Thread.Sleep(1000);
                            if (printTask.State == PrintTaskState.Canceled)
                            {
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            this.OnPrintProgressChanged(this.printedPaged);
                            if (!this.WaitForPrinterReady(false, 2500))
                            {
                                printTask.PrinterError = this.GetLastError();
                                printTask.State = PrintTaskState.Fault;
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
                    else 
                    {
                        // isContinue is set by ContinueTask. The resumed run rebuilds the current
                        // page and the remaining count from curCount, the copies reported so far.
                        if (isContinue) 
                        {
                            int pageCount = printTask.PrintCount;
                            int curCount = this.curCount;
                            if (printTask.PrintCount > 1)
                            {
                                // Both branches add one. For example, from start page 1, 7 or 6
                                // copies done with 3 per page both give page 3.
                                int pageNumber = curCount / pageCount + startPageN - 1;
                                if (curCount % pageCount == 0)
                                {
                                    pageNumber += 1;
                                }
                                else 
                                {
                                    pageNumber += 1;
                                }
                                printTask.UpdatePageNumber(pageNumber);
                            }
                            else 
                            {
                                // With one copy per page, the page number is the start page plus
                                // the copy count done.
                                printTask.UpdatePageNumber(startPageN + curCount);
                            }
                            // Example: 12 remaining with curCount 7 leaves 5 to send.
                            printCount = printCount - this.curCount;
                            needFillData = true;
                        }
                        // dbPrintCount keeps this count for the final wait loop, because
                        // printCount is reassigned inside the page loop.
                        string totalString = $"&DB{printCount}&";
                        int dbPrintCount = printCount;
                        byte[] totalData = GetAscIIBytesByString(totalString);
                        this.Send(totalData);
                        if (needFillData)
                        {
                            // Stops any earlier fill thread before new page data is produced.
                            this.CloseChangePrintThread();
                            // Page sending runs in an action handed to UIAction.STAAsync, so the
                            // print thread ends after scheduling it and the completion calls
                            // happen from that action.
                            UIAction.STAAsync(() =>
                            {
                                // curPageNumber is the send cursor and startPageNum the render
                                // cursor. Both start at CurrentPageNumber, so a resumed task
                                // starts at the page set by UpdatePageNumber.
                                int curPageNumber = printTask.CurrentPageNumber;
                                int startPageNum = curPageNumber;
                                // Cleared so pages rendered for an earlier run are not sent again.
                                this.dic.Clear();
                                System.Threading.AutoResetEvent autoReset = new AutoResetEvent(false);
                                bool isGenerateDataFinish = false;
                                // The producer renders pages in ascending order and signals
                                // autoReset after storing each one, letting the sender wait for
                                // just the page it needs.
                                Task.Factory.StartNew(() =>
                                {
                                    while (startPageNum <= endPageNumber)
                                    {
                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            return;
                                        }
#pragma warning disable CA1416
                                        System.Threading.Thread.Sleep(10);
                                        byte[] data = GetPrintDataParallel(startPageNum, printTask);
                                        // AddOrUpdate replaces any data already stored for the
                                        // same page number.
                                        this.dic.AddOrUpdate(startPageNum, data, (key, oldValue) => data);
                                        autoReset.Set();
                                        startPageNum++;
                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            return;
                                        }
                                    }
                                    isGenerateDataFinish = true;
                                }).ContinueWith(t =>
                                {
                                    if (t.IsFaulted)
                                    {
                                        Log.Error($"Error:{t.Exception}");
                                    }
                                    isGenerateDataFinish = true;
                                    autoReset.Set();
                                });
                                // CurrentPageIndex counts pages sent in this run. The throttle
                                // loop compares it with printedPaged, and it is reported as
                                // progress.
                                this.CurrentPageIndex = 1;
                                //打印前状态核实
                                while (curPageNumber <= endPageNumber)
                                {
                                    //确定无任务在进行查询一次状态后退出
                                    while (this.LastError.HasValue && this.LastError != PrinterError.NoError)
                                    {
                                        // While an error is recorded, polls every 100 ms. Once the
                                        // printer is ready, it keeps querying in recover mode
                                        // until the recover byte reads 1, then clears LastError
                                        // and resumes Printing.
                                        Thread.Sleep(100);
                                        if (this.WaitForPrinterReady(false, 2500))
                                        {
                                            if (printTask.State == PrintTaskState.Canceled)
                                            {
                                                this.OnPrintTaskCompleted(printTask);
                                                return;
                                            }
                                            while (true)
                                            {
                                                var progress = this.QueryPrintProgress(true);
                                                Thread.Sleep(100);
                                                if (progress.Item1 == 1)
                                                {
                                                    break;
                                                }
                                                if (printTask.State == PrintTaskState.Canceled)
                                                {
                                                    this.OnPrintTaskCompleted(printTask);
                                                    return;
                                                }
                                            }
                                            printTask.State = PrintTaskState.Printing;
                                            this.LastError = PrinterError.NoError;
                                        }
                                        if (printTask.State == PrintTaskState.Canceled)
                                        {
                                            this.OnPrintTaskCompleted(printTask);
                                            return;
                                        }
                                    }
                                    if (printTask.State == PrintTaskState.Canceled)
                                    {
                                        this.OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                    printCount = printTask.PrintCount;
                                    //这个状态 可能会被异步函数修改
                                    printTask.State = PrintTaskState.Printing;
                                    //上一次 打印结束错误结果
                                    PrinterError error = PrinterError.NoError;
                                    // The wait happens only while the producer is still running.
                                    // Because the event auto-resets, each Set lets one wait
                                    // through.
                                    if (!isGenerateDataFinish)
                                    {
                                        autoReset.WaitOne();
                                    }
                                    if (printTask.State == PrintTaskState.Canceled)
                                    {
                                        this.OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                    byte[] pageData = null;
                                    // If the page was never stored, for example because the
                                    // producer stopped on cancel or an exception, the task ends as
                                    // Fault.
                                    if(this.dic.ContainsKey(curPageNumber))
                                    {
                                        pageData = this.dic[curPageNumber];
                                    }
                                    else
                                    {
                                        printTask.State = PrintTaskState.Fault;
                                        this.OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                    // The page data already carries the copy count from
                                    // GetPrintDataWithCopy.
                                    error = this.Send(pageData);
                                    if (error != PrinterError.NoError && this.IsEndPrintTask(error, printTask))
                                    {
                                        printTask.PrinterError = error;
                                        printTask.State = PrintTaskState.Fault;
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                    //发送第二张图片后判断状态
                                    if (curPageNumber < endPageNumber && !this.WaitForPrinterReady(false, 2500))
                                    {
                                        printTask.PrinterError = this.GetLastError();
                                        printTask.State = PrintTaskState.Fault;
                                    }
                                    // A nonzero error code from the device is stored and ends the
                                    // wait. Otherwise, while more than 2 pages are sent ahead of
                                    // the printed count, it waits 1 s and polls again. Example:
                                    // CurrentPageIndex 5 with printedPaged 2 waits, and
                                    // printedPaged 3 lets it go on.
                                    while (true)
                                    {
                                        Tuple<int,int> t = this.QueryPrintProgress();
                                        if (t.Item1 != 0)
                                        {
                                            // The stored error is handled by the error wait loop
                                            // at the top of the next page.
                                            this.LastError = this.GetError(t.Item1);
                                            break;
                                        }
                                        else
                                        {
                                            Thread.Sleep(1000);
                                            if (this.CurrentPageIndex - this.printedPaged > 2)
                                            {
                                                if (printTask.State == PrintTaskState.Canceled)
                                                {
                                                    this.OnPrintTaskCompleted(printTask);
                                                    return;
                                                }
                                                continue;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    Thread.Sleep(1000);
                                    // CurrentPageNumber is set only after the page is sent, so a
                                    // resumed task restarts from the last page sent.
                                    printTask.CurrentPageNumber = curPageNumber;

                                    this.OnPrintProgressChanged(this.CurrentPageIndex);
                                    curPageNumber++;
                                    this.CurrentPageIndex++;
                                }
                                //send finish
                                while (true)
                                {
                                    // Waits at 100 ms steps until the printer's finished count
                                    // reaches the count sent with &DB or it reports an error.
                                    var progress = this.QueryPrintProgress();
                                    // The target is dbPrintCount, the count sent with &DB, not the
                                    // reassigned printCount.
                                    int finishedCount = progress.Item2;
                                    if (progress.Item1 != 0)
                                    {
                                        this.LastError = this.GetError(progress.Item1);
                                        break;
                                    }
                                    this.OnPrintProgressChanged(finishedCount);
                                    if (finishedCount >= dbPrintCount)
                                    {
                                        break;
                                    }
                                    Thread.Sleep(100);
                                    if (printTask.State == PrintTaskState.Canceled)
                                    {
                                        this.OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                }
                                // Reached after the last page is confirmed or an error code ends
                                // the wait. OnPrintTaskCompleted keeps a Fault state and makes any
                                // other state Completed.
                                printTask.State = PrintTaskState.Completed;
                                this.OnPrintTaskCompleted(printTask);
                            });
                        }
                    }
                }
                catch (Exception ex) 
                {
                    // Any exception on the print thread faults the task with UnknowError. This
                    // handler does not call OnPrintTaskCompleted, so the shared fields are not
                    // reset here.
                    Log.Error($"Error:{ex}");
                    printTask.PrinterError = PrinterError.UnknowError;
                    printTask.State = PrintTaskState.Fault;
                }
            });
            // As a background thread it does not keep the process alive, and it runs at the
            // highest priority.
            this._printTaskThread.IsBackground = true;
            this._printTaskThread.Priority = ThreadPriority.Highest;
            this._printTaskThread.Name = "打印线程";
            this._printTaskThread.Start();
        }

        /// <summary>
        /// Reports success without any work, since progress is polled inside ExecutePrintTask.
        /// </summary>
        protected override void ProcessMessageLoop(out bool isSuccess)
        {
            isSuccess = true;
        }

        /// <summary>
        /// Called from the producer task. It writes the page's bitmap into the shared
        /// PrintItem.Image and then builds that page's bytes with PrintCount copies.
        /// </summary>
        private byte[] GetPrintDataParallel(int pageNum, PrintTask printTask)
        {
            int curPrintCount = printTask.PrintCount;
            printTask.PrintItem.Image = printTask.GetBitmap(pageNum);
            return this.GetPrintDataWithCopy(printTask.PrintItem,curPrintCount);
        }

        /// <summary>
        /// Sends &amp;ZS&amp; after waiting ReadTimeSpan. Only an 8-byte reply whose bytes 0 and 2
        /// match the expected values is parsed. The printed count is little-endian in bytes 3 and
        /// 4, for example 0x2C and 0x01 give 300. In recover mode the error code is byte 6, which
        /// callers compare with 1; otherwise it is byte 5. Any other reply returns (0, 0) and
        /// leaves printedPaged unchanged.
        /// </summary>
        private Tuple<int, int> QueryPrintProgress(bool isQueryRecover = false)
        {
            int errorCode = 0;
            int printedCount = 0;
            string target = "&ZS&";
            byte[] data = this.GetAscIIBytesByString(target);
            Thread.Sleep(this.ReadTimeSpan);
            var inFo = this.UsbDevice.WriteAndRead(data,2000);
            if (inFo != null && inFo.Length == 8 && inFo[0] == 0x0C && inFo[2] == 0x42)
            {
                printedCount = this.printedPaged = inFo[3] + (inFo[4] << 8);
                if (isQueryRecover)
                {
                    errorCode = inFo[6];
                }
                else
                {
                    errorCode = inFo[5];
                }
                this.IsRecover = inFo[6] == 0x01;
            }

            return Tuple.Create(errorCode, printedCount);
        }

        /// <summary>
        /// 等待查询队列状态
        /// </summary>
        /// <returns></returns>
        public bool WaitForPrinterReady(bool isTaskStart, int timeOut = 30000)
        {
            this.IsBusying = true;
            int num = 0;
            byte[] data = this.GetAscIIBytesByString("&ER&");
            while (num < timeOut)
            {
                if (this.State == PrinterState.Offline)
                {
                    return false;
                }
                num += 10;
                byte[] response = this.UsbDevice.WriteAndRead(data,2000);
                // tryCount starts at 2, so at most GetMaxTryGetStateCount() - 2 extra reads are
                // made. The 10 ms pause is taken only when a reply came back with the wrong
                // length.
                int tryCount = 2;
                int maxTryCount = this.GetMaxTryGetStateCount();
                //查询数据可能会超时，设定重试次数
                while ((response == null || response.Length != 7) && tryCount < maxTryCount)
                {
                    if (response != null)
                    {
                        Thread.Sleep(10);
                    }
                    response = this.UsbDevice.WriteAndRead(data,2000);
                    tryCount++;
                }
                // A reply that is null or has unexpected header bytes is treated as ready.
                // Otherwise byte 4 gives the error and, when a task is starting, byte 5 gives the
                // busy status.
                if (response != null && response[0] == 0x0d && response[2] == 0x63)
                {
                    if (isTaskStart)
                    {
                        if (this.GetPrinterStatus(response[5]) == PrinterStatus.Busy)
                        {
                            this.IsBusying = true;
                            return false;
                        }
                        else
                        {
                            this.LastError = this.GetError(response[4]);
                            this.IsBusying = false;
                            return this.LastError == PrinterError.NoError;
                        }
                    }
                    else
                    {
                        this.LastError = this.GetError(response[4]);
                        this.IsBusying = false;
                        return this.LastError == PrinterError.NoError;
                    }
                }
                else
                {
                    this.IsBusying = false;
                    return true;
                }
            }
            this.LastError = PrinterError.Offlined;
            this.IsBusying = false;
            return false;
        }

        /// <summary>
        /// Stores the count in curCount, which the resume path reads as copies done, and updates
        /// the task. If the DataContext has a writable PrintedPageCount property, it is set through
        /// reflection; otherwise nothing more happens.
        /// </summary>
        private void OnPrintProgressChanged(int printCount)
        {
            this.curCount = printCount;
            if (CurrentPrintTask != null)
            {
                CurrentPrintTask.UpdateProgress(printCount);
            }
            if (this.DataContext != null)
            {
                PropertyInfo property = this.DataContext.GetType().GetProperty("PrintedPageCount");
                if ((property != null) && (property.CanWrite))
                {
                    property.SetValue(this.DataContext, printCount, null);
                }
            }
        }

        /// <summary>
        /// Stops an alive fill thread with Abort. If that throws, the catch waits for the thread
        /// with Join. The reference is cleared in finally either way.
        /// </summary>
        private void CloseChangePrintThread()
        {
            if (this.fillDataThread != null)
            {
                try
                {
                    if (this.fillDataThread.IsAlive)
                    {
                        this.fillDataThread.Abort();
                    }
                }
                catch 
                {
                    this.fillDataThread.Join();
                }
                finally
                {
                    this.fillDataThread = null;
                }
            }
        }

        /// <summary>
        /// Overrides the base fault handling with no action.
        /// </summary>
        protected override void OnPrintTaskFault(PrintTask printTask)
        {
        }

        /// <summary>
        /// Sends &amp;ZZ&amp; to the device, resets all shared print state and clears the whole
        /// task list, dropping any queued tasks as well.
        /// </summary>
        protected override void OnPrintTaskCancel(PrintTask printTask)
        {
            byte[] cancelData = GetAscIIBytesByString("&ZZ&");
            this.Send(cancelData);
            this.StopMessageLoop();
            this.CloseChangePrintThread();
            this.needFillData = true;
            this.isContinue = false;
            this.pageDatas.Clear();
            printTask.ChangePrintDics.Clear();
            this.curCount = 0;
            this.PrintTaskList.Clear();
        }

        /// <summary>
        /// The flags must be set before ExecutePrintTask, because its thread reads isContinue to
        /// compute the resume page and the remaining count.
        /// </summary>
        public override void ContinueTask(PrintTask printTask)
        {
            this.needFillData = true;
            this.isContinue = true;
            ExecutePrintTask(printTask);
        }

        /// <summary>
        /// The cancel command goes to the device only for a canceled task. After the shared state
        /// is reset, every state except Fault, Canceled included, becomes Completed.
        /// </summary>
        protected override void OnPrintTaskCompleted(PrintTask printTask)
        {
            if (printTask.State == PrintTaskState.Canceled)
            {
                byte[] cancelData = GetAscIIBytesByString("&ZZ&");
                this.Send(cancelData);
            }
            this.StopMessageLoop();
            this.CloseChangePrintThread();
            this.curCount = 0;
            this.isContinue = false;
            this.needFillData = true;
            this.pageDatas.Clear();
            printTask.ChangePrintDics.Clear();
            if (printTask.State != PrintTaskState.Fault)
            {
                printTask.State = PrintTaskState.Completed;
            }
        }

        /// <summary>
        /// Only 0x81 means busy; every other status value counts as ready.
        /// </summary>
        private PrinterStatus GetPrinterStatus(int state)
        {
            switch (state)
            {
                case 0x81:
                    return PrinterStatus.Busy;
                default:
                    return PrinterStatus.Ready;
            }
        }

        /// <summary>
        /// Maps the device's error byte. Codes 0x07 and 0x3f both map to OutOfCarbonRibbon, and any
        /// unlisted code gives UnknowError.
        /// </summary>
        private PrinterError GetError(int errorCode)
        {
            switch (errorCode)
            {
                case 0x00:
                    return PrinterError.NoError;
                case 0x01:
                    return PrinterError.Offlined;
                case 0x02:
                    return PrinterError.OutOfPaper;
                case 0x03:
                    return PrinterError.LidOpened;
                case 0x04:
                    return PrinterError.PrinterEngineError;
                case 0x05:
                    return PrinterError.Overheated;
                case 0x06:
                    return PrinterError.RibbonException;
                case 0x07:
                    return PrinterError.OutOfCarbonRibbon;
                case 0x08:
                    return PrinterError.CutFailed;
                case 0x3b:
                    return PrinterError.UnidentifiedRibbon;
                case 0x3c:
                    return PrinterError.PaperUnidentified;
                case 0x3d:
                    return PrinterError.RibbonError;
                case 0x3e:
                    return PrinterError.StickerError;
                case 0x3f:
                    return PrinterError.OutOfCarbonRibbon;
                case 0x40:
                    return PrinterError.OutOfSticker;
                default:
                    return PrinterError.UnknowError;
            }
        }

        /// <summary>
        /// The last progress count reported through OnPrintProgressChanged. It is zeroed on
        /// completion, on cancel and in DoSomething.
        /// </summary>
        private int curCount;
        private bool needFillData = true;
        private Queue<byte[]> pageDatas = new Queue<byte[]>();
        private Thread fillDataThread = null;
        /// <summary>
        /// True only between ContinueTask and the next completion or cancel.
        /// </summary>
        private bool isContinue = false;
        /// <summary>
        /// Set from byte 6 of each parsed progress reply.
        /// </summary>
        private bool IsRecover = false;
        /// <summary>
        /// Starts true and is set during WaitForPrinterReady. After a failed start check, it
        /// decides whether the task becomes PrinterBusy or Fault.
        /// </summary>
        private bool IsBusying = true;
        /// <summary>
        /// Shared between the producer task and the sender, and keyed by page number.
        /// </summary>
        private ConcurrentDictionary<int, byte[]> dic = new ConcurrentDictionary<int, byte[]>();
        /// <summary>
        /// Copies printed as last read by QueryPrintProgress. It is zeroed at each task start.
        /// </summary>
        private int printedPaged = 0;
    }
}
