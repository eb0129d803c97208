/*
 * Adds pause, resume and reconnect handling for an ESC label printer on USB that writes through a
 * SyncSplitWriteUsbDevice. Send reports a failed write as Offlined, and IsEndPrintTask reopens the
 * device on that error. WaitForPrinterReady polls the status byte and keeps looping while it
 * reports a pause or busy state. Pause and ContinueTask send the device's pause and resume
 * commands, and PauseStartTime, cleared on task start and resume, delays each poll while it is
 * set.
 */
using System;
using System.Collections;
using System.Threading;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;
using norlenex.USB;
using norlenex.Util;

namespace norlenex.Print.Printers
{
    public class PT_36EU : ESCPrinter
    {
        /// <summary>
        /// 暂停时间
        /// </summary>
        protected const int PauseTimeSpan = 1000;

        /// <summary>
        /// 暂停时间
        /// </summary>
        protected DateTime? PauseStartTime = null;

        public PT_36EU(string vid, string pid)
            : base(vid, pid)
        { }

        #region override

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
			PrintTimeSpan = 20;
			DefaultName = "PT-36EU";
			DefaultMarginLeft = 0;
			DefaultMarginTop = 0;
			DefaultMarginRight = 0;
			IconPath = "pack://application:,,,/Print;component/Images/PT-36EU.png";
			MaxPrintWidth = 32;
			SeriesType = PrinterSeriesType.PT36EUSeries;
		}


		/// <summary>
		/// The device object is built from VPath through this factory instead of the base default.
		/// </summary>
		protected override IUsbDevice CreateUsbDevice()
		{
			return new SyncSplitWriteUsbDevice(VPath);
		}

		/// <summary>
		/// A failed 5000 ms write maps to Offlined, the only error IsEndPrintTask treats as
		/// recoverable.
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
        /// On Offlined the device is closed, reopened and given the default 60000 ms to become
        /// ready. Returning false means retry; returning true means give up.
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
        
        /// <summary>
        /// Each pass adds a fixed 10 to totalTime instead of measuring time, so timeOut bounds the
        /// number of polls, and while bit 5 is set the loop continues past that bound. A canceled
        /// current task makes it return true at once.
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
                // Retries through WriteAndRead with 50 ms pauses until exactly one byte arrives or
                // GetMaxTryGetStateCount attempts are used. After the last try, a longer reply
                // still has its first byte decoded.
                while ((datas == null || datas.Length != 1) && tryReadCount < tryReadMaxCount)
                {
                    Thread.Sleep(50);
                    datas = UsbDevice.WriteAndRead(ESCCommandBytes.GetState, 2000);
                    tryReadCount++;
                }

                if (datas != null && datas.Length > 0)
                {
                    var vData = new byte[] { datas[0] };

                    // Bits count from the least significant. 0x10 (bit 4) calls OnError and fails,
                    // 0x20 (bit 5) marks the task Pausing and polls again after 50 ms, 0x04 (bit
                    // 2) polls again after 10 ms, and 0x00 returns ready.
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
                        Thread.Sleep(50);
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
                    // A null or empty reply after the retries is recorded as Offlined.
                    LastError = PrinterError.Offlined;
                    return false;
                }
            }

            LastError = PrinterError.Offlined;
            return false;
        }

        /// <summary>
        /// Resumes a device-paused current task with the continue command; otherwise it clears the
        /// task's error and queues it again as Waiting.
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
        /// With a current task, marks it paused and sends the pause command, reading the reply for
        /// up to 2000 ms.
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
