/*
 * Drives a TSPL label printer reached through a USB path. InitializeDefaultProperty fixes its
 * limits and gap-only paper type, GetSettingString builds the TSPL job header placed before each
 * bitmap, and WaitForPrinterReady polls a one-byte status until the printer is ready, faulted or
 * out of time. A fault found while polling is stored in LastError, which GetLastError hands back
 * to the caller.
 */
using System;
using System.Threading;
using Common.Apps;
using Print.Printers.Categorys;
using Print.Series;
using Utils;

namespace Print.Printers
{
    public class JMD453 : TSPLPrinter
    {
        public JMD453(string vPath)
            : base(vPath)
        { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            MaxPrintWidth = 76;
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
            // Gap is the only paper type offered for this model, though GetSettingString still
            // handles None.
            PaperTypes = new System.Collections.Generic.List<PaperGapType>() { PaperGapType.Gap };
            SeriesType = PrinterSeriesType.DriverSeries;
        }

        /// <summary>
        /// Pixel sizes are divided by 8 with integer division to fill SIZE in mm and the BITMAP
        /// byte width. For example, a 576×400 image at y=0 gives SIZE 72 mm,50 mm and BITMAP
        /// x,0,72,400,0, and the string stops after that comma so the raster bytes can follow
        /// directly.
        /// </summary>
        protected override string GetSettingString(int x, int y, IImage bmp, int speed, int density, PaperGapType paperGapType)
        {
            var width = bmp.Width / 8;
            var height = (bmp.Height + y) / 8;
            var p = bmp.Width / 8;
            var kb = bmp.Height;
            // None writes a zero gap for continuous media, and every other type writes a 3 mm gap;
            // otherwise the two headers are identical.
            if (paperGapType == PaperGapType.None)
            {
                return
                string.Format(
                    "SIZE {0} mm,{1} mm\r\nGAP 0,0 \r\nREM SET GAP 0\r\nDIRECTION 0,0\r\nREFERENCE 30,0\r\nOFFSET 0 mm\r\nSET PEEL OFF\r\nSET TEAR OFF\r\nSET RIBBON OFF\r\nSET HEAD OFF\r\nD={2}\r\nS={3}\r\nDENSITY D\r\nSPEED S\r\nSET COUNTER @0 +1\r\n@0=\"0001\"\r\nCLS\r\nBITMAP {4},{5},{6},{7},0,",
                    width, height, density, speed, x, y, p, kb);
            }
            else
            {
                return
                string.Format(
                    "SIZE {0} mm,{1} mm\r\nGAP 3 mm,0 mm\r\nREM SET GAP 3\r\nDIRECTION 0,0\r\nREFERENCE 30,0\r\nOFFSET 0 mm\r\nSET PEEL OFF\r\nSET TEAR OFF\r\nSET RIBBON OFF\r\nSET HEAD OFF\r\nD={2}\r\nS={3}\r\nDENSITY D\r\nSPEED S\r\nSET COUNTER @0 +1\r\n@0=\"0001\"\r\nCLS\r\nBITMAP {4},{5},{6},{7},0,",
                    width, height, density, speed, x, y, p, kb);
            }
        }

        public override PrinterError? GetLastError()
        {
            return LastError;
        }

        private static byte[] GetStateCommand = new byte[] { 0x1b, 0x21, 0x3F };

        /// <summary>
        /// Only single-byte replies are decoded. No reply, or a reply of any other length, is taken
        /// as ready, as are 0x00 and unknown codes. Codes 0x04 and 0x05 poll again after 1000 ms
        /// and 100 ms, so the timeout check can only end the loop while the printer keeps answering
        /// with those.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            DateTime startTime = DateTime.Now;
            double totalTime = 0;
            while (true)
            {
                totalTime = (DateTime.Now - startTime).TotalMilliseconds;
                if (totalTime > timeOut)
                {
                    return false;
                }

                byte[] datas = UsbDevice.WriteAndRead(GetStateCommand, 2000);

                if (datas != null && datas.Length == 1)
                {
                    switch (datas[0])
                    {
                        case 0x00:
                            break;
                        case 0x01:
                            LastError = PrinterError.LockedRotor;
                            return false;
                        case 0x02:
                            LastError = PrinterError.OutOfPaper;
                            return false;
                        case 0x03:
                            LastError = PrinterError.OutOfCarbonRibbon;
                            return false;
                        case 0x04:
                            Thread.Sleep(1000);
                            continue;
                        case 0x05:
                            Thread.Sleep(100);
                            continue;
                        case 0x06:
                            LastError = PrinterError.LidOpened;
                            return false;
                        default:
                            break;
                    }
                    return true;
                }
                return true;
            }
        }
    }
}
