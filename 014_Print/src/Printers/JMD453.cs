/*
 * Describes a TSPL label printer. It fixes the device limits: 76 mm width, speed 1–5, density 1–15
 * and gap paper only. GetSettingString turns the bitmap size and offsets into the TSPL header that
 * comes before the raster, choosing continuous or 3 mm gap media. WaitForPrinterReady polls a
 * one-byte status reply until the printer is idle or reports a fault. It stores faults in
 * LastError, which GetLastError returns, so callers read the error after a false result.
 */
using System;
using Drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Windows.Media;
using System.Threading;
using Common;
using Common.Models;
using Print.Models;
using Print.Printers.Models;
using Print.Printers;
using Print.Printers.Categorys;
using Print.Printers.Preperties;
using Print.Printers.Helpers;
using Print.Series;
using USB;
using Utils;

namespace Print.Printers
{
    public class JMD453 : TSPLPrinter
    {
        public JMD453(string vPath)
            : base(vPath)
        {

        }
        /// <summary>
        /// 默认属性
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            MaxPrintWidth = 76; //mm
            MinSpeed = 1;
            MaxSpeed = 5;
            MinDensity = 1;
            MaxDensity = 15;
            PrintCmdMode = PrintCmdMode.TSPL;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            Name = "JMD453";
            IconPath = "pack://application:,,,/Print;component/Images/PT801.png";
            // Only Gap is offered, replacing whatever list the base set up.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.Gap);
            SeriesType = PrinterSeriesType.DriverSeries;
        }

        /// <summary>
        /// Pixel sizes are divided by 8 and written as millimetres. For example, a 608 x 400 bitmap
        /// at y = 16 gives SIZE 76 mm,(400 + 16) / 8 = 52 mm and BITMAP rows of 76 bytes. Integer
        /// division drops a partial byte, so 610 pixels still gives 76. The string stops at the
        /// open BITMAP parameter list, so the raster bytes must follow it directly.
        /// </summary>
        protected override string GetSettingString(int x, int y, IImage bmp, int speed, int density, PaperGapType paperGapType)
        {
            int width = bmp.Width / 8;
            int height = (bmp.Height + y) / 8;
            int arrayBufferWidth = bmp.Width / 8;
            int arrayBufferHeight = bmp.Height;
            // None means continuous media and gets GAP 0,0; every other type gets a 3 mm gap, and
            // nothing else in the header changes.
            if (paperGapType == PaperGapType.None)
            {
                return String.Format("SIZE {0} mm,{1} mm\r\nGAP 0,0 \r\nREM SET GAP 0\r\nDIRECTION 0,0\r\nREFERENCE 30,0\r\nOFFSET 0 mm\r\nSET PEEL OFF\r\nSET TEAR OFF\r\nSET RIBBON OFF\r\nSET HEAD OFF\r\nD={2}\r\nS={3}\r\nDENSITY D\r\nSPEED S\r\nSET COUNTER @0 +1\r\n@0=\"0001\"\r\nCLS\r\nBITMAP {4},{5},{6},{7},0,",
                    width, height, density, speed, x, y, arrayBufferWidth, arrayBufferHeight);
            }
            else
            {
                return String.Format("SIZE {0} mm,{1} mm\r\nGAP 3 mm,0 mm\r\nREM SET GAP 3\r\nDIRECTION 0,0\r\nREFERENCE 30,0\r\nOFFSET 0 mm\r\nSET PEEL OFF\r\nSET TEAR OFF\r\nSET RIBBON OFF\r\nSET HEAD OFF\r\nD={2}\r\nS={3}\r\nDENSITY D\r\nSPEED S\r\nSET COUNTER @0 +1\r\n@0=\"0001\"\r\nCLS\r\nBITMAP {4},{5},{6},{7},0,",
                    width, height, density, speed, x, y, arrayBufferWidth, arrayBufferHeight);
            }
        }


        #region GetLastError 获取最近一次的错误代码


        public override Nullable<PrinterError> GetLastError()
        {
            return LastError;
        }
        #endregion

        #region GetState  获取打印机状态
        /// <summary>
        /// Status request written on every poll; the code expects a single-byte answer.
        /// </summary>
        private static byte[] GetStateCommand = new byte[] { 0x1B, 0x21, 0x3F };
        /// <summary>
        /// 等待返回状态
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            // Elapsed time is wall-clock and checked only at the top of each pass, so a call can
            // overrun timeOut by one 2-second read plus one sleep.
            DateTime startTime = DateTime.Now;
            double spentTime = 0;
            while (true)
            {
                spentTime = (DateTime.Now - startTime).TotalMilliseconds;
                if (spentTime > timeOut)
                {
                    return false;
                }
                byte[] data = UsbDevice.WriteAndRead(GetStateCommand, 2000);
                // A missing or multi-byte reply counts as ready, not as an error.
                if (data != null && data.Length == 1)
                {
                    switch (data[0])
                    {
                        case 0x00:
                            // 正常打印
                            break;
                        // Codes 1, 2, 3 and 6 store a fault in LastError and stop waiting.
                        case 0x01:
                            // 堵头错误;
                            LastError = PrinterError.LockedRotor;
                            return false;
                        case 0x02:
                            // 无纸;
                            LastError = PrinterError.OutOfPaper;
                            return false;
                        case 0x03:
                            // 无碳带
                            LastError = PrinterError.OutOfCarbonRibbon;
                            return false;
                        // Codes 4 and 5 re-poll after 1 s or 100 ms, still bounded by timeOut.
                        case 0x04:
                            // 打印中
                            Thread.Sleep(1000);
                            continue;
                        case 0x05:
                            Thread.Sleep(100);
                            continue;
                        case 0x06:
                            LastError = PrinterError.LidOpened;
                            return false;
                        // Code 0 and any unlisted code fall through to a ready result, and
                        // LastError is left as it was.
                        default:
                            break;
                    }
                    return true;
                }
                else
                {
                    return true;
                }
            }
        }
        #endregion
    }
}
