/*
 * Describes a TSPL printer whose Name is set to T-168. It sets the device limits and turns a print
 * item into TSPL bytes at origin 0,0. GetDetail sends diagnostic text commands through Read and
 * parses the speed and density replies with ReadInt. WaitForPrinterReady polls a one-byte status
 * code and stores faults in LastError, which GetLastError returns after a false result.
 */
using System;
using System.Text;
using Drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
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
    public class JMD500 : TSPLPrinter
    {
        public JMD500(string vPath)
            : base(vPath)
        {

        }
        /// <summary>
        /// 默认属性
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            MaxPrintWidth = 100; //mm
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




        public override byte[] GetPrintData(PrintItem printItem)
        {
            // The item is first converted to the bitmap actually sent; its speed, density and gap
            // type then go into the TSPL header.
            IImage bitmap = GetActualPrintBitmap(printItem);
            byte[] data = ImageToPrintContent(0, 0, bitmap, printItem.Speed, printItem.Density, printItem.PagerGapType); //TSPL

            return data;
        }

        /// <summary>
        /// Pixel sizes are divided by 8 and written as millimetres. For example, an 800 x 480
        /// bitmap at y = 0 gives SIZE 100 mm,60 mm and BITMAP rows of 100 bytes. This header turns
        /// tear and ribbon on. It stops at the open BITMAP parameter list, so the raster must
        /// follow it directly.
        /// </summary>
        protected override string GetSettingString(int x, int y, IImage bmp, int speed, int density, PaperGapType paperGapType)
        {
            int width = bmp.Width / 8;
            int height = (bmp.Height + y) / 8;
            int arrayBufferWidth = bmp.Width / 8;
            int arrayBufferHeight = bmp.Height;
            // Continuous media (None) gets GAP 0 mm; any other type uses a 3 mm gap.
            if (paperGapType == PaperGapType.None)
            {
                return String.Format("SIZE {0} mm,{1} mm\r\nGAP 0 mm,0 mm\r\nDIRECTION 0,0\r\nREFERENCE 0,0\r\nOFFSET 0 mm\r\nSET PEEL OFF\r\nSET TEAR ON\r\nSET RIBBON ON\r\nSET HEAD OFF\r\nD={2}\r\nS={3}\r\nDENSITY D\r\nSPEED S\r\nSET COUNTER @0 +1\r\n@0=\"0001\"\r\nCLS\r\nBITMAP {4},{5},{6},{7},0,",
                    width, height, density, speed, x, y, arrayBufferWidth, arrayBufferHeight);
            }
            else
            {
                return String.Format("SIZE {0} mm,{1} mm\r\nGAP 3 mm,0 mm\r\nDIRECTION 0,0\r\nREFERENCE 0,0\r\nOFFSET 0 mm\r\nSET PEEL OFF\r\nSET TEAR ON\r\nSET RIBBON ON\r\nSET HEAD OFF\r\nD={2}\r\nS={3}\r\nDENSITY D\r\nSPEED S\r\nSET COUNTER @0 +1\r\n@0=\"0001\"\r\nCLS\r\nBITMAP {4},{5},{6},{7},0,",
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

        public override PrinterDetail GetDetail()
        {
            PrinterDetail result = new PrinterDetail();
            string cmdString1 = "DIGNOSTIC DIGINTERFACE USB\r\n";
            string cmdString2 = "DIGNOSTIC DIGREPORT REPSPEED\r\n";
            string cmdString3 = "DIGNOSTIC DIGREPORT REPDENSITY\r\n";
            // The first command's reply is read and discarded; only the speed and density reports
            // are parsed.
            Read(cmdString1);

            string speedResponse = Read(cmdString2);
            string densityResponse = Read(cmdString3);

            // Each field is null when its reply is empty or cannot be parsed, so callers must
            // allow for missing values.
            result.Speed = ReadInt(speedResponse);
            result.Density = ReadInt(densityResponse);
            return result;
        }

        /// <summary>
        /// Takes the text after the first colon, with closing parentheses removed. For example,
        /// "SPEED:4.5)" becomes ["SPEED", "4.5"] and yields 4, because the double is truncated.
        /// Empty or whitespace text, text without a colon, or an unparsable value gives null.
        /// Anything after a second colon is ignored.
        /// </summary>
        private Nullable<int> ReadInt(string response)
        {
            if (!string.IsNullOrWhiteSpace(response))
            {
                response = response.Replace(")", "");
                string[] strs = response.Split(new char[] { ':' });
                if (strs.Length > 1)
                {
                    string valueStr = strs[1];
                    double value;
                    // This overload parses with the current culture's number format.
                    if (Double.TryParse(valueStr, out value))
                    {
                        return (int)value;
                    }
                }
            }
            return null;
        }

        protected string Read(string cmdString)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(cmdString);

            // A null or empty reply within 2 seconds becomes an empty string, which ReadInt turns
            // into null.
            byte[] response = UsbDevice.WriteAndRead(bytes, 2000);
            if (response == null || response.Length == 0)
                return string.Empty;
            String result = Encoding.ASCII.GetString(response);
            return result;
        }

        /// <summary>
        /// Single-byte status query written on every poll.
        /// </summary>
        private static byte[] GetStateCommand = new byte[] { 0x1B, 0x21, 0x3F };
        /// <summary>
        /// 等待返回状态
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            // The timeout is wall-clock and tested only at the start of a pass, so one 2-second
            // read and one sleep can run past it.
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
                // No reply, or a reply longer than one byte, ends the wait as ready.
                if (data != null && data.Length == 1)
                {
                    switch (data[0])
                    {
                        case 0x00:
                            // 正常打印
                            break;
                        // Codes 1, 2, 3 and 6 record a fault and stop; codes 4 and 5 re-poll after
                        // 1 s or 100 ms.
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
                        default:
                            break;
                    }
                    // Code 0 and unlisted codes count as ready and leave LastError unchanged.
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
