/*
 * Drives a narrow ESC printer with pause and resume support. Send writes job data, and a failed
 * write becomes Offlined. IsEndPrintTask answers Offlined by reopening the USB device and waiting
 * for the printer before deciding whether the task ends. WaitForPrinterReady polls the one-byte
 * state and treats paper-out as a pause that keeps polling past the timeout. Pause and
 * ContinueTask send the printer's pause and continue commands and move the current task into and
 * out of Pausing; a task that is not the current one is requeued.
 */
using Utils;
using Common.Apps;
using System;
using System.Collections;
using Print.Series;
using Print.Printers.Categorys;

namespace Print.Printers
{
    public class PT_29EU : ESCPrinter
    {
        /// <summary>
        /// The two commands differ only in the last byte: 0 continues and 1 pauses.
        /// </summary>
        protected static readonly byte[] ContinuePrintCmd = new byte[] { 29, 40, 76, 3, 0, 85, 3, 0 };
        protected static readonly byte[] PausePrintCmd = new byte[] { 29, 40, 76, 3, 0, 85, 3, 1 };

        protected const int PauseTimeSpan = 1000;

        /// <summary>
        /// When set, each poll in WaitForPrinterReady waits until PauseTimeSpan ms have passed
        /// since this time. Starting or continuing a task clears it.
        /// </summary>
        protected DateTime? PauseStartTime = null;

        public PT_29EU(string vpath)
            : base(vpath)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            PrintTimeSpan = 100; //毫秒 每行的时间
            DefaultName = "PT-29EU";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0; //这个模式下设置无用
            DefaultMarginRight = 0;
            IconPath = "pack://application:,,,/Print;component/Images/PT-29EU.png";
            MaxPrintWidth = 25;
            SeriesType = PrinterSeriesType.PT29EUSeries;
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
        /// Returning false keeps the task running. Only an Offlined error triggers a reopen and up
        /// to 60 s of waiting; any other error, or a printer that is still not ready, ends the
        /// task.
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

            // The read channel is cleared once here, not before each query or retry.
            UsbDevice.ClearReadChannel();
            bool needTryGetStateAgain = false;
            // needTryGetStateAgain lets a paper-out pass run even after time reaches timeOut.
            // While paper is out, the call holds until paper returns, the task is canceled or the
            // printer goes offline.
            while (time < timeOut || needTryGetStateAgain)
            {
                if (State == PrinterState.Offline)
                {
                    return false;
                }
                // CurrentPrintTask is used without a null check, so a task must be in progress
                // when this runs; a canceled task ends the wait as ready.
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

                // time counts passes in steps of 10, not real milliseconds.
                time += 10;
                byte[] response = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                int tryCount = 0;
                int maxTryGetStateCount = GetMaxTryGetStateCount();
                // Failed or multi-byte replies are retried up to GetMaxTryGetStateCount times, 100
                // ms apart.
                while ((response == null || response.Length > 1) && tryCount < maxTryGetStateCount)
                {
                    System.Threading.Thread.Sleep(100);
                    response = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                    tryCount++;
                }
                if (response != null && response.Length >= 1)
                {
                    byte[] data = new byte[] { response[0] };
                    var bits = new BitArray(data);
                    // Bits are read least significant first: bit 4 is 0x10, bit 5 is 0x20 and bit
                    // 2 is 0x04, checked in that order.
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
                            System.Threading.Thread.Sleep(100);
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
            // Only a task that is current and Pausing is resumed in place. Any other task is reset
            // to Waiting with no error and queued again.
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
                // The pause command's reply is not examined.
                UsbDevice.WriteAndRead(PausePrintCmd, 2000);
            }
        }
    }
}
