/*
 * Drives a wide-format USB label printer. It sets the model's limits, centres each page image on a
 * fixed 200 mm paper width, and runs each print task on a background thread. Before a page goes
 * out, WaitForPrinterReady polls the &ER& status query, and WaitForSendWindow polls the &ZS&
 * printed-page count so that only a few pages wait inside the device. ExecutePrintTask either
 * sends one image with all its copies, or, for a changing print, announces the total and then
 * streams one image per page. Unrecognised replies, exceptions and timeouts in these waits end as
 * ready rather than as an error.
 */
using norlenex.Print.Series;
using norlenex.USB;
using norlenex.Util;
using System;
using System.Collections;
using System.Threading;

namespace norlenex.Print.Printers {
    public class T3200 : WidePrinter {
        /// <summary>
        /// Upper bound on sent-but-unprinted pages in the changing-print path. With PrintCount 1
        /// and four pages already sent, the fifth is sent only once the device reports at least 2
        /// printed (4 - 2 &lt;= 2).
        /// </summary>
        private const int MaxBufferedPages = 2;

        public T3200(string vid, string pid) : base(vid, pid) {
        }

        protected override void InitializeDefaultProperty() {
            // The base defaults are applied first so that every value set below overrides them.
            base.InitializeDefaultProperty();
            DefaultName = "T32Series";
            DefaultDensity = 5;

            MinDensity = 0;
            MaxDensity = 15;

            MaxPrintWidth = 256;
            PrintPosition = PrintPosition.Center;

            MinLabelHeight = 60;
            MinLabelWidth = 60;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultMarginRight = -1;
            IconPath = "avares://norlenex.Print/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true);

            //压句末空格
            PrintCmdMode = PrintCmdMode.Custom;
            SeriesType = PrinterSeriesType.WidePrinterSeries;
        }

        /// <summary>
        /// 调整T3200的打印图像
        /// </summary>
        protected override IImage GetActualPrintBitmap(PrintItem printItem) {
            // Relies on the base returning a TransformImage; any other IImage makes this cast
            // throw.
            var adjustBitMap = (TransformImage)base.GetActualPrintBitmap(printItem);
            double labelWidth = 200 * PixelCountPerMM; //图像的纸张宽度固定为200mm
            double differ = labelWidth - adjustBitMap.Width;  //减去图像的宽度得到打印图像右边距
            // Only images narrower than the paper are padded. If PixelCountPerMM were 8,
            // labelWidth would be 1600; an image 1201 wide gives differ 399, OffsetX grows by 199
            // and Width becomes 1600.
            if (differ > 0) {
                adjustBitMap.OffsetX = adjustBitMap.OffsetX + (int)Math.Floor(differ / 2);
                adjustBitMap.Width = (int)Math.Ceiling(labelWidth);
            }
            return adjustBitMap;
        }

        protected virtual int GetMaxTryGetStateCount() {
            return 15;
        }

        /// <summary>
        /// 离线状态下等待打印机就绪的诊断日志
        /// </summary>
        private void LogOfflineReadyCheck(string where) {
            // The tag depends on whether PrinterUsbTrace saw a kernel detach of this VID/PID
            // within the 8000 window, so the log separates a spurious unplug from a real removal.
            var tag = PrinterUsbTrace.IsRecentKernelDetach(VId, PId, 8000) ? "[PrinterUsb][假拔插]" : "[PrinterUsb][设备移除]";
            Log.Error($"{tag} {where} State=Offline Name={Name} VID={VId} PID={PId}");
        }

        /// <summary>
        /// 打印机准备状态阻塞检查, 在打印之前调用
        /// 状态指令: &ER&
        /// 字节 0: 一定为 13, 表示返回数据长度
        /// 字节 2: 一定为 99 表示返回的是状态数据
        /// 字节 4: 报错数据, 非0 表示有报错
        /// 字节 5: 是状态数据, 为129 表示正在打印
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000) {
            // An offline printer fails at once with Offlined, before any USB traffic.
            if (State == PrinterState.Offline) {
                LogOfflineReadyCheck("WaitForPrinterReady");
                LastError = PrinterError.Offlined;
                return false;
            }
            byte[] checkData = GetAscIIBytesByString("&ER&");
            // TickCount is a wrapping int, but the unchecked subtraction below still gives elapsed
            // milliseconds across a wrap.
            int beginTime = Environment.TickCount;
            // Counts consecutive replies that match neither status format; any recognised reply
            // resets it.
            int emptyReadCount = 0;
            //超时退出循环
            while (Environment.TickCount - beginTime < timeOut) {
                // Re-checked on every pass because the loop can run for up to timeOut milliseconds
                // while State changes elsewhere.
                if (State == PrinterState.Offline) {
                    LogOfflineReadyCheck("WaitForPrinterReady.loop");
                    LastError = PrinterError.Offlined;
                    return false;
                }
                try {
                    //通信检测, 打印头是否报错
                    UsbDevice.ClearReadChannel(); //防止就绪检查触发残留页级应答, 导致通道滞后
                    UsbDevice.Write(checkData, 10000);
                    Thread.Sleep(ReadTimeSpan);
                    byte[] resutBytes = UsbDevice.Read(2000);
                    // A full status reply needs at least 7 bytes with the length and marker bytes
                    // described above; shorter or unmarked replies fall to the checks below.
                    if (resutBytes != null && resutBytes.Length >= 7 && resutBytes[0] == 13 && resutBytes[2] == 99) {
                        emptyReadCount = 0;
                        byte code1 = resutBytes[4]; //报错返回的数据
                        byte code2 = resutBytes[5]; //状态返回的数据 0 正常状态, 129: 正常但正在打印

                        //非正常打印
                        if (code1 != 0) {
                            LastError = MapWidePrinterError(code1);
                            return false;
                        }

                        //等待打印机就绪, 只有当叫 129(正在打印时) 为 0 才算
                        if (code2 == 129) {
                            // Still printing: poll again in 200 ms, still bounded by timeOut.
                            Thread.Sleep(200);
                            continue;
                        }

                        LastError = PrinterError.NoError;
                        return true;
                    }
                    // Short replies of 1 to 4 bytes are read as a bit field. Up to the first 3
                    // bytes are copied, and the first set bit from index 2 upward becomes the
                    // PrinterError with that number. For example, a first byte of 0x08 sets bit 3
                    // and gives (PrinterError)3. Bits 0 and 1 are ignored, and with no set bit the
                    // printer counts as ready.
                    if (resutBytes is { Length: >= 1 and <= 4 }) {
                        emptyReadCount = 0;
                        byte[] temp = new byte[Math.Min(3, resutBytes.Length)];
                        Array.Copy(resutBytes, temp, temp.Length);
                        BitArray binArray = new BitArray(temp);
                        for (int i = 2; i < binArray.Count; i++) {
                            if (binArray[i]) {
                                //有报错信息
                                LastError = (PrinterError)i;
                                return false;
                            }
                        }
                        LastError = PrinterError.NoError;
                        return true;
                    }
                    //T3200 页级应答模式下, 就绪检查经常抢读到残留 PageNumber 或空包, 不当作离线
                    emptyReadCount++;
                    // A second unrecognised reply in a row is taken as ready after a 300 ms pause.
                    // Such replies are null, empty, or 5 or more bytes without the header.
                    if (emptyReadCount >= 2) {
                        Thread.Sleep(300);
                        LastError = PrinterError.NoError;
                        return true;
                    }
                } catch (Exception ex) {
                    // Any USB exception also ends the wait as ready, after it is logged.
                    Log.Error($"WaitForPrinterReady error:{ex}");
                    Thread.Sleep(300);
                    LastError = PrinterError.NoError;
                    return true;
                }
                Thread.Sleep(200);
            }
            //预防打印机未关机时出现进度错乱
            Thread.Sleep(300);
            // Reaching timeOut, for example while the status byte stays 129, also reports ready.
            LastError = PrinterError.NoError;
            return true;
        }

        /// <summary>
        /// Maps the error byte of a full &amp;ER&amp; reply; any code above 4 becomes UnknowError.
        /// </summary>
        private static PrinterError MapWidePrinterError(byte errorCode) {
            return errorCode switch {
                0 => PrinterError.NoError,
                1 => PrinterError.OutOfPaper,
                2 => PrinterError.LidOpened,
                3 => PrinterError.PrinterEngineError,
                4 => PrinterError.Overheated,
                _ => PrinterError.UnknowError
            };
        }

        /// <summary>
        /// 查询 T3200 页级应答的累计打印页数, 返回 -1 表示查询失败
        /// </summary>
        protected virtual int QueryPrintedPageCount() {
            try {
                byte[] checkData = GetAscIIBytesByString("&ZS&");
                Thread.Sleep(ReadTimeSpan);
                byte[] resutBytes = UsbDevice.WriteAndRead(checkData, 1000);
                // Only an 8-byte reply with 12 in byte 0 and 66 in byte 2 is accepted; anything
                // else, null included, ends with -1.
                if (resutBytes is { Length: 8 } && resutBytes[0] == 12 && resutBytes[2] == 66) {
                    // The count is little-endian in bytes 3 and 4: 0x05 and 0x01 give 0x0105 =
                    // 261, so the range is 0 to 65535.
                    return (resutBytes[4] << 8) | resutBytes[3];
                }
            } catch (Exception ex) {
                Log.Error($"QueryPrintedPageCount error:{ex}");
            }
            return -1;
        }

        /// <summary>
        /// 滑动窗口控制: 已发送页数 - 已打印页数 <= maxBuffered 才能再发
        /// </summary>
        protected virtual bool WaitForSendWindow(int sentPageCount, int maxBufferedPages, int timeOut = 180000) {
            int beginTime = Environment.TickCount;
            int queryFailCount = 0;   //连续查询失败计数, 仅一次失败不能视为设备无响应
            while (Environment.TickCount - beginTime < timeOut) {
                if (State == PrinterState.Offline) {
                    LogOfflineReadyCheck("WaitForSendWindow");
                    LastError = PrinterError.Offlined;
                    return false;
                }
                int printedPageCount = QueryPrintedPageCount();
                if (printedPageCount >= 0) {
                    queryFailCount = 0;
                    // With 4 sent and a maximum of 2, a printed count of 2 opens the window (4 - 2
                    // = 2), while 1 keeps polling every 300 ms.
                    if (sentPageCount - printedPageCount <= maxBufferedPages) {
                        return true;
                    }
                } else {
                    //查不到已打印页数, 单次失败时继续轮询, 不能当作设备无响应
                    queryFailCount++;
                    if (queryFailCount >= 2) {
                        //连续查询失败认为设备未应答 ZS 查询, 不继续阻塞, 继续发后续数据
                        Thread.Sleep(2500);
                        LastError = PrinterError.NoError;
                        return true;
                    }
                }
                Thread.Sleep(300);
            }
            // A timeout is logged and still returns true; this method returns false only when the
            // printer goes offline.
            Log.Error($"WaitForSendWindow timeout, sent={sentPageCount}, continue");
            LastError = PrinterError.NoError;
            return true;
        }

        protected override void ExecutePrintTask(PrintTask printTask) {
            // Takes the task out of the queue and marks both task and printer as printing, then
            // returns while the thread does the work. Every exit from the thread reports through
            // OnPrintTaskCompleted.
            PrintTaskList.Remove(printTask);
            printTask.State = PrintTaskState.Printing;
            State = PrinterState.Printing;
            _printTaskThread = new Thread(() => {
                try {
                    var printedPageCount = printTask.PrintedCount;
                    Initalize(1);
                    if (!WaitForPrinterReady()) {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        OnPrintTaskCompleted(printTask);
                        return;
                    }
                    int start = 1;
                    int end = 1;
                    if (printTask.PrintItem.StartPageNumber != null && printTask.PrintItem.EndPageNumber != null) {
                        start = printTask.PrintItem.StartPageNumber.Value;
                        end = printTask.PrintItem.EndPageNumber.Value;
                        // With a page range, progress resumes from pages already done: PrintCount
                        // 2, CurrentPageNumber 4, start 1 and PrintedCount 1 give 2 * (4 - 1) + 1
                        // = 7.
                        printedPageCount = (printTask.PrintCount * (printTask.CurrentPageNumber - start)) + printTask.PrintedCount; //开始页码和页数都有值的情况
                    }
                    // Copies times pages in range, counting at least one copy: PrintCount 0 with
                    // pages 3 to 5 gives 1 * 3 = 3.
                    int totalPageCount = Math.Max(printTask.PrintCount, 1) * (end - start + 1);
                    TotalPageCount = totalPageCount;
                    if (!printTask.IsChangePrint) {
                        printTask.PrintItem.Image = printTask.GetBitmap(start); //打印前先重新获取图片
                        // A fixed print sends the start page's image once, with totalPageCount
                        // copies.
                        var result = PrintWithCopy(printTask.PrintItem, totalPageCount);
                        if (result != PrinterError.NoError) {
                            //打印失败则不弹出报错弹窗
                            if (IsEndPrintTask(result, printTask)) {
                                printTask.PrinterError = result;
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                        } else {
                            // A successful copy run moves progress by one step, not by
                            // totalPageCount.
                            printedPageCount++;
                            printTask.UpdateProgress(printedPageCount);
                        }
                    } else {
                        // Both the &TOTAL and &DB commands carry totalPageCount and go out before
                        // any page image.
                        var pageCmdData = GetAscIIBytesByString($"&TOTAL{totalPageCount}&");
                        Send(pageCmdData);
                        string printCmdStr = $"&DB{totalPageCount}&";
                        var printCmdData = GetAscIIBytesByString(printCmdStr);
                        Send(printCmdData);

                        // A changing print needs a start page; without one, .Value throws and the
                        // catch below records UnknowError.
                        printTask.CurrentPageNumber = printTask.PrintItem.StartPageNumber!.Value;
                        int sentPageCount = 0;   //已发出且等待设备反馈的页数
                        for (int i = printTask.CurrentPageNumber; i <= end; i++) {
                            printTask.PrintItem.Image = printTask.GetBitmap(i);
                            //任务可能在等待齐备时取消或故障, 此时不能继续发送
                            if (printTask.State == PrintTaskState.Canceled || printTask.State == PrintTaskState.Fault) {
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            // Any state other than Canceled or Fault, such as PrinterBusy, is
                            // overwritten with Printing for this page.
                            printTask.State = PrintTaskState.Printing;
                            if (printTask.PrintItem.WriteRFID) {
                                printTask.PrintItem.RFIDData = printTask.GetRFIDContent(i);
                            }
                            // A page without an image faults the task unless this printer is an
                            // ICarvingDevice.
                            if (printTask.PrintItem.Image == null && this is not ICarvingDevice && printTask.State == PrintTaskState.Printing) {
                                printTask.PrinterError = PrinterError.UnknowError;
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            //滑动窗口控制: 每发一页前, 等到已发页数 - 已打印页数 <= maxBuffered
                            if (sentPageCount > 0 && !WaitForSendWindow(sentPageCount, MaxBufferedPages)) {
                                // Falls back to Offlined when GetLastError gives null.
                                printTask.PrinterError = GetLastError() ?? PrinterError.Offlined;
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            if (!WaitForPrinterReady()) {
                                printTask.PrinterError = GetLastError();
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            CurrentPageIndex = printedPageCount;
                            var result = PrintWithCopy(printTask.PrintItem, printTask.PrintCount);
                            if (result != PrinterError.NoError) {
                                //打印失败则不弹出报错弹窗
                                if (IsEndPrintTask(result, printTask)) {
                                    printTask.PrinterError = result;
                                    printTask.State = PrintTaskState.Fault;
                                    OnPrintTaskCompleted(printTask);
                                    return;
                                }
                            } else {
                                // Counts copies, not distinct pages: with PrintCount 3, two sent
                                // pages make sentPageCount 6, while printedPageCount, used for
                                // progress, rises by one per page.
                                sentPageCount += Math.Max(printTask.PrintCount, 1);
                                printedPageCount++;
                                printTask.UpdateProgress(printedPageCount);
                            }
                            // The page number advances even after a failure that IsEndPrintTask
                            // lets pass, so that page is not resent.
                            printTask.CurrentPageNumber++;
                            printTask.UpdatePageNumber(printTask.CurrentPageNumber);
                        }
                        //等所有页都打印完后再切换完成态, 避免 Completed 早于真正打印完成
                        if (sentPageCount > 0) {
                            // A window of 0 waits until the device reports every sent page
                            // printed, or until the query fails twice or the timeout passes.
                            WaitForSendWindow(sentPageCount, 0);
                        }
                    }
                    printTask.State = PrintTaskState.Completed;
                } catch (Exception ex) {
                    Log.Error($"Error:{ex}");
                    // Any exception on the thread ends the task as a Fault with UnknowError.
                    printTask.PrinterError = PrinterError.UnknowError;
                    printTask.State = PrintTaskState.Fault;
                }
                OnPrintTaskCompleted(printTask);
            }) {
                // A background thread does not keep the process alive if the application exits
                // mid-print.
                IsBackground = true,
                Name = "打印线程"
            };
            _printTaskThread.Start();
        }

        protected override void OnPrintTaskCompleted(PrintTask printTask) {
            //打印完成了才调用这个去切换成完成状态
            if (printTask.State != PrintTaskState.Fault && printTask.State != PrintTaskState.Canceled && printTask.State != PrintTaskState.PrinterBusy) {
                printTask.State = PrintTaskState.Completed;
            }
            base.OnPrintTaskCompleted(printTask);
        }
    }
}
