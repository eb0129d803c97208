/*
 * Drives a 32 mm ESC printer with pause and resume, using a USB device type that splits writes.
 * Job data goes through Send, where a failed write is reported as Offlined; IsEndPrintTask then
 * reopens the device and waits for the printer before deciding whether the task ends.
 * WaitForPrinterReady polls a one-byte state and keeps waiting through paper-out, marking the task
 * Pausing meanwhile. Pause and ContinueTask send the pause and continue commands, or requeue a
 * task that is not current.
 */
using Utils;
using Common.Apps;
using System;
using System.Collections;
using USB;
using Print.Series;
using Print.Printers.Categorys;

namespace Print.Printers
{
    public class PT_36EU : ESCPrinter
    {
        /// <summary>
        /// Identical except for the last byte: 0 continues and 1 pauses.
        /// </summary>
        protected static readonly byte[] ContinuePrintCmd = new byte[] { 29, 40, 76, 3, 0, 85, 3, 0 };
        protected static readonly byte[] PausePrintCmd = new byte[] { 29, 40, 76, 3, 0, 85, 3, 1 };

        protected const int PauseTimeSpan = 1000;

        /// <summary>
        /// A non-null value makes each poll wait until PauseTimeSpan (1000 ms) has elapsed since
        /// it; task start and ContinueTask reset it to null.
        /// </summary>
        protected DateTime? PauseStartTime = null;

        public PT_36EU(string vpath)
            : base(vpath)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            PrintTimeSpan = 20; //毫秒 每行的时间
            DefaultName = "PT-36EU";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0; //这个模式下设置无用
            DefaultMarginRight = 0;
            IconPath = "pack://application:,,,/Print;component/Images/PT-36EU.png";
            MaxPrintWidth = 32;
            SeriesType = PrinterSeriesType.PT36EUSeries;
        }

        /// <summary>
        /// Every USB operation in this class goes through the device returned here, built from
        /// VPath.
        /// </summary>
        protected override IUsbDevice CreateUsbDevice()
        {
            return new SyncSplitWriteUsbDevice(VPath);
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        protected override PrinterError Send(byte[] data)
        {
            bool result = UsbDevice.Write(data, 5000);
            if (result)
                return PrinterError.NoError;
            else
            {
                return PrinterError.Offlined;
            }
        }

        /// <summary>
        /// false means keep printing. After an Offlined error the device is closed, reopened and
        /// given 60 s to become ready; other errors, or a failed wait, end the task.
        /// </summary>
        protected override bool IsEndPrintTask(PrinterError printerError, PrintTask printTask)
        {
            if (printerError == PrinterError.Offlined)
            {
                UsbDevice.Close();
                UsbDevice.Open();
                if (WaitForPrinterReady(60000))
                {
                    return false;
                }
            }
            return true;
        }

        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            PrintItem result = base.GetActualPrintItem(printItem);
            return result;
        }

        /// <summary>
        /// 等待返回状态
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            int time = 0;//超时计时器

            UsbDevice.ClearReadChannel();
            bool needTryGetStateAgain = false;
            // While paper is out, the flag keeps the loop alive past timeOut. The call then
            // returns only when paper is back, the task is canceled, the printer is offline, or
            // another state is read.
            while (time < timeOut || needTryGetStateAgain)
            {
                if (State == PrinterState.Offline)
                {
                    return false;
                }
                // Assumes CurrentPrintTask is set; a canceled task returns true at once.
                if (CurrentPrintTask.State == PrintTaskState.Canceled)
                {
                    return true;
                }
                needTryGetStateAgain = false;

                //1秒钟内的PauseStartTime
                if (PauseStartTime != null)
                {
                    var dateSpan = DateTime.Now - PauseStartTime.Value;
                    while (dateSpan.TotalMilliseconds < PauseTimeSpan)
                    {
                        System.Threading.Thread.Sleep(10);
                        dateSpan = DateTime.Now - PauseStartTime.Value;
                    }
                }

                // Each pass adds 10 however long it took, so timeOut limits the number of passes,
                // not real time.
                time += 10;
                byte[] response = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                int tryCount = 0;
                int maxTryGetStateCount = GetMaxTryGetStateCount();
                // Retries null or multi-byte replies up to GetMaxTryGetStateCount times, 50 ms
                // apart, without clearing the read channel between them.
                while ((response == null || response.Length > 1) && tryCount < maxTryGetStateCount)
                {
                    System.Threading.Thread.Sleep(50);
                    response = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                    tryCount++;
                }
                if (response != null && response.Length >= 1)
                {
                    byte[] data = new byte[] { response[0] };
                    var bits = new BitArray(data);
                    // bits[4] (0x10) is checked before bits[5] (0x20) and bits[2] (0x04), so an
                    // open cover wins over paper-out and heat.
                    if (bits[4]) //Cover Open
                    {
                        OnError();
                        return false;
                    }
                    else if (bits[5])//缺纸状态
                    {
                        if (CurrentPrintTask.State == PrintTaskState.Canceled)
                        {
                            return true;
                        }
                        else
                        {
                            CurrentPrintTask.State = PrintTaskState.Pausing;
                            needTryGetStateAgain = true;
                            System.Threading.Thread.Sleep(50);
                            continue;
                        }
                    }
                    else if (bits[2]) //散热指示
                    {
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }
                    return true;
                }
                else
                {
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }
            LastError = PrinterError.Offlined;
            return false;
        }

        public override void ContinueTask(PrintTask printTask)
        {
            PauseStartTime = null;
            // A paused current task is resumed in place with the continue command. Any other task
            // is cleared of its error, set to Waiting and added back to the queue.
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

        public override void Pause()
        {
            base.Pause();
            //监控此打印任务的状态
            PrintTask currentPrintTask = CurrentPrintTask;
            if (currentPrintTask != null)
            {
                currentPrintTask.IsPaused = true;
                currentPrintTask.State = PrintTaskState.Pausing;
                // Sent only when a task is current; its reply is ignored.
                UsbDevice.WriteAndRead(PausePrintCmd, 2000);
            }
        }

    }
}
