/*
 * Drives a TSPL label printer reached through a USB path. GetPrintData renders a PrintItem's
 * bitmap at origin 0,0 and wraps it with the header from GetSettingString. GetDetail sends text
 * diagnostic queries through Read and parses speed and density with ReadInt. WaitForPrinterReady
 * polls a one-byte status and records faults in LastError for GetLastError.
 */
using System;
using System.Threading;
using Print.Printers.Categorys;
using Print.Series;
using Utils;

namespace Print.Printers
{
    /// <summary>
    /// T-168
    /// </summary>
    public class JMD500 : TSPLPrinter
    {
        public JMD500(string vPath)
            : base(vPath)
        { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            MaxPrintWidth = 100;
            MinSpeed = 1;
            MaxSpeed = 5;
            MinDensity = 1;
            MaxDensity = 15;
            PrintCmdMode = PrintCmdMode.TSPL;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            Name = "T-168";
            IconPath = "pack://application:,,,/Print;component/Images/T168.png";
            SeriesType = PrinterSeriesType.DriverSeries;
        }

        /// <summary>
        /// The bitmap is always placed at x=0, y=0, so the SIZE height equals the image height
        /// divided by 8.
        /// </summary>
        public override byte[] GetPrintData(PrintItem printItem)
        {
            IImage bmp = GetActualPrintBitmap(printItem);
            var cmdBytes = ImageToPrintContent(0, 0, bmp, printItem.Speed, printItem.Density, printItem.PagerGapType);
            return cmdBytes;
        }

        /// <summary>
        /// Pixel sizes are divided by 8 (integer) for SIZE in mm and for the BITMAP byte width. For
        /// example, an 800×480 image at y=0 gives SIZE 100 mm,60 mm and BITMAP 0,0,100,480,0, and
        /// the string stops after that comma so the raster bytes follow directly. PaperGapType.None
        /// writes a zero gap; every other type writes a 3 mm gap.
        /// </summary>
        protected override string GetSettingString(int x, int y, IImage bmp, int speed, int density, PaperGapType paperGapType)
        {
            var width = bmp.Width / 8;
            var height = (bmp.Height + y) / 8;
            var p = bmp.Width / 8;
            var kb = bmp.Height;
            if (paperGapType == PaperGapType.None)
            {
                return
                string.Format(
                    "SIZE {0} mm,{1} mm\r\nGAP 0 mm,0 mm\r\nDIRECTION 0,0\r\nREFERENCE 0,0\r\nOFFSET 0 mm\r\nSET PEEL OFF\r\nSET TEAR ON\r\nSET RIBBON ON\r\nSET HEAD OFF\r\nD={2}\r\nS={3}\r\nDENSITY D\r\nSPEED S\r\nSET COUNTER @0 +1\r\n@0=\"0001\"\r\nCLS\r\nBITMAP {4},{5},{6},{7},0,",
                    width, height, density, speed, x, y, p, kb);
            }
            else
            {
                return
                string.Format(
                    "SIZE {0} mm,{1} mm\r\nGAP 3 mm,0 mm\r\nDIRECTION 0,0\r\nREFERENCE 0,0\r\nOFFSET 0 mm\r\nSET PEEL OFF\r\nSET TEAR ON\r\nSET RIBBON ON\r\nSET HEAD OFF\r\nD={2}\r\nS={3}\r\nDENSITY D\r\nSPEED S\r\nSET COUNTER @0 +1\r\n@0=\"0001\"\r\nCLS\r\nBITMAP {4},{5},{6},{7},0,",
                    width, height, density, speed, x, y, p, kb);
            }
        }

        public override PrinterError? GetLastError()
        {
            return LastError;
        }

        /// <summary>
        /// The interface query is sent first and its reply is ignored. The speed and density
        /// replies are then parsed, and either value stays null when its query gets no reply or no
        /// number.
        /// </summary>
        public override PrinterDetail GetDetail()
        {
            PrinterDetail printerDetail = new PrinterDetail();

            string interfaceString = "DIGNOSTIC DIGINTERFACE USB\r\n";//这些值字母一定要大写
            string reportString = "DIGNOSTIC DIGREPORT REPSPEED\r\n";
            string reportStrng1 = "DIGNOSTIC DIGREPORT REPDENSITY\r\n";

            Read(interfaceString);
            var speedResponse = Read(reportString);
            var densityResponse = Read(reportStrng1);

            printerDetail.Speed = ReadInt(speedResponse);
            printerDetail.Density = ReadInt(densityResponse);

            return printerDetail;
        }

        /// <summary>
        /// Removes every ')' and parses the part between the first and second ':' as a double,
        /// truncating it to int. For example, "A:3.6)" becomes "A:3.6", then "3.6", then 3. Empty
        /// text, a reply without ':' or a non-numeric part yields null.
        /// </summary>
        private int? ReadInt(string response)
        {
            if (!string.IsNullOrWhiteSpace(response))
            {
                response = response.Replace(")", "");
                string[] strs = response.Split(':');
                if (strs.Length > 1)
                {
                    string str = strs[1];
                    double value;
                    if (double.TryParse(str, out value))
                    {
                        return (int)value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the text as ASCII and decodes the reply as ASCII, waiting up to 2000 ms. No reply
        /// or an empty one returns string.Empty, which ReadInt turns into null.
        /// </summary>
        protected string Read(string cmdString)
        {
            byte[] cmd = System.Text.Encoding.ASCII.GetBytes(cmdString);
            byte[] datas = UsbDevice.WriteAndRead(cmd, 2000);
            if (datas == null || datas.Length == 0)
                return string.Empty;
            string data = System.Text.Encoding.ASCII.GetString(datas);
            return data;
        }

        private static byte[] GetStateCommand = new byte[] { 0x1b, 0x21, 0x3F };

        /// <summary>
        /// Any reply that is not exactly one byte counts as ready, as do 0x00 and unrecognised
        /// codes. 0x04 and 0x05 poll again after 1000 ms and 100 ms, and only those repeats let the
        /// timeout be reached. The other listed codes set LastError and return false.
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
                else
                    return true;
            }
        }
    }
}
