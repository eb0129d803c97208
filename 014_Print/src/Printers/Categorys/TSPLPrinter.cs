/*
 * Prints labels on a TSPL printer by sending a text command header, raw bitmap bytes and a PRINT
 * command in one buffer. GetActualPrintItem applies rotation and converts millimetre sizes to
 * pixels. GetPrintData renders the resulting image through ImageToPrintContent. Send polls
 * readiness before handing the packages to the inherited USB path. WaitForPrinterReady stores the
 * last status byte in _state, and GetLastError derives the reported error from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using USB;
using RFID;
using Utils;
using System.Threading;
using Print.RFID;

namespace Print.Printers.Categorys
{
    /// <summary>
    /// Tspl打印机
    /// </summary>
    public class TSPLPrinter : USBPrinter
    {
        #region 构造

        public TSPLPrinter(string vPath)
            : base(vPath)
        {

        }

        /// <summary>
        /// 初始化默认属性
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // Marks this printer as using the TSPL command set.
            PrintCmdMode = PrintCmdMode.TSPL;
        }
        #endregion

        /// <summary>
        /// 获取实际打印项
        /// </summary>
        /// <param name="printItem"></param>
        /// <returns></returns>
        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            var actualPrintItem = new PrintItem();

            var transImage = new TransformImage(printItem.Image);

            actualPrintItem.Density = printItem.Density;
            actualPrintItem.Speed = printItem.Speed;
            actualPrintItem.PagerGapType = printItem.PagerGapType;
            actualPrintItem.Width = printItem.Width;
            actualPrintItem.OffsetX = printItem.OffsetX;
            actualPrintItem.OffsetY = printItem.OffsetY;
            actualPrintItem.Height = printItem.Height;

            // For 90 and 270 degree rotation, width and height are swapped before the pixel size
            // is computed; 180 degrees keeps them.
            if (printItem.Direction == PrintDirection.Rotate270)
            {
                transImage.Direction = ImageDirection.Rotate270;

                //交换宽高
                actualPrintItem.Width = printItem.Height;
                actualPrintItem.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate90)
            {
                transImage.Direction = ImageDirection.Rotate90;

                //交换宽高
                actualPrintItem.Width = printItem.Height;
                actualPrintItem.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate180)
            {
                transImage.Direction = ImageDirection.Rotate180;
            }

            // Millimetres are converted to pixels and rounded up. At 8 pixels per millimetre, a 40
            // mm by 30 mm label rotated 90 degrees gives w = 240 and h = 320.
            int w = (int)Math.Ceiling((double)actualPrintItem.Width * PixelCountPerMM);
            int h = (int)Math.Ceiling((double)actualPrintItem.Height * PixelCountPerMM);

            transImage.OffsetX = (int)(printItem.OffsetX * PixelCountPerMM);
            transImage.OffsetY = (int)(printItem.OffsetY * PixelCountPerMM);

            transImage.Width = w;
            // The image is made taller by OffsetY so the vertical shift fits inside it. The
            // offsets use the unrotated values and are truncated rather than rounded.
            transImage.Height = h + transImage.OffsetY;

            actualPrintItem.Image = transImage;

            return actualPrintItem;
        }
        /// <summary>
        /// 打印机状态
        /// </summary>
        private TSPLPrinterState _state = TSPLPrinterState.Normal;


        protected virtual string GetSettingString(int x, int y, IImage bmp, int speed, int density, PaperGapType gapType)
        {
            #region line壹
            // Sizes come from pixel counts divided by 8, so a 320 by 240 pixel bitmap at y = 0
            // gives SIZE 40 mm,30 mm and a BITMAP row width of 40 bytes. Speed and density are
            // inserted as given.
            int labelWidth = bmp.Width / 8;
            int labelHeight = (bmp.Height + y) / 8;
            int width = bmp.Width / 8;
            int height = bmp.Height;

            // The header ends with BITMAP mode 0 and a trailing comma, so the raw bitmap bytes
            // must follow it directly.
            string setting = string.Format("SIZE {0} mm,{1} mm\r\nDIRECTION 0,0\r\nSET GAP ON\r\nCLS\r\nSPEED {2}\r\nDENSITY {3}\r\nBITMAP {4},{5},{6},{7},0,", labelWidth, labelHeight, speed, density, x, y, width, height);
            #endregion

            return setting;
        }
        protected byte[] ImageToPrintContent(int x, int y, IImage bmp, int speed, int density, PaperGapType gapType)
        {
            #region line壹
            int labelWidth = bmp.Width / 8;
            int labelHeight = (bmp.Height + y) / 8;
            int[] factors = new int[] { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };
            // Row width is rounded down to whole bytes, so pixel columns past the last multiple of
            // 8 are not sent.
            int width = bmp.Width / 8;
            int height = bmp.Height;

            List<byte> bytes = new List<byte>();

            string setting = GetSettingString(x, y, bmp, speed, density, gapType);
            LogUtil.Debug(setting);
            #endregion

            #region Bitmap
            bytes.AddRange(Encoding.Default.GetBytes(setting));

            byte[] data = new byte[bmp.Height * width];

            int dataIndex = 0;

            for (int i = 0; i < bmp.Height; i++)
            {
                ///坐标
                int index = 0;

                int hindex = 0;

                /// <summary>
                /// 实际点阵宽度
                /// </summary>
                int realWidth = 0;

                for (int j = 0; j < width; j++)
                {
                    int current = 0;

                    for (int j2 = 0; j2 < 8 && realWidth < bmp.Width; j2++)
                    {
                        var color = bmp.GetColor(realWidth, i);

                        // Bits are set for light or transparent pixels, judged by the red channel
                        // alone being above 106, so dark pixels stay 0. This is the opposite sense
                        // to the SmallBufferESCPrinter encoding.
                        if (color.R > 106 || color.A == 0)
                        {
                            int factor = factors[j2];

                            current += factor;
                        }

                        realWidth++;

                        hindex += 3;
                    }

                    data[dataIndex] = (byte)current;

                    dataIndex++;
                }
            }

            bytes.AddRange(data);

            // The print command follows the bitmap data, and its text is encoded with the system
            // default code page.
            var end = Encoding.Default.GetBytes("\r\nPRINT 1, 1\r\n");

            bytes.AddRange(end);

            #endregion
            return bytes.ToArray();
        }

        public override byte[] GetPrintData(PrintItem printItem)
        {
            var bmpPrint = GetActualPrintBitmap(printItem);

            byte[] bytes = ImageToPrintContent(0, 0, bmpPrint, printItem.Speed, printItem.Density, printItem.PagerGapType);

            return bytes;
        }
        protected override PrinterError Send(List<byte[]> packages)
        {
            // The readiness result is not checked, so the packages are sent whatever it returns.
            WaitForPrinterReady(60000);
            return base.Send(packages);
        }

        #region 优化

        /// <summary>
        /// 获取打印机最后的错误
        /// </summary>
        /// <returns></returns>
        public override PrinterError? GetLastError()
        {
            // Combined states map to a single error: ribbon takes priority over everything, out of
            // paper over an open head, and an open head over a jam. Pause and Printing count as no
            // error, and a status byte not listed here gives null.
            switch (_state)
            {
                case TSPLPrinterState.Normal:
                    return PrinterError.NoError;
                case TSPLPrinterState.HeadOpened:
                    return PrinterError.LidOpened;
                case TSPLPrinterState.PaperJam:
                    return PrinterError.LockedRotor;
                case TSPLPrinterState.PaperJamAndHeadOpened:
                    return PrinterError.LidOpened;
                case TSPLPrinterState.OutOfPaper:
                    return PrinterError.OutOfPaper;
                case TSPLPrinterState.OutOfPaperAndHeadOpened:
                    return PrinterError.OutOfPaper;
                case TSPLPrinterState.OutOfRibbon:
                    return PrinterError.OutOfCarbonRibbon;
                case TSPLPrinterState.OutOfRibbonAndHeadOpened:
                    return PrinterError.OutOfCarbonRibbon;
                case TSPLPrinterState.OutOfRibbonAndPaperJam:
                    return PrinterError.OutOfCarbonRibbon;
                case TSPLPrinterState.OutOfRibbonAndPaperJamAndHeadOpened:
                    return PrinterError.OutOfCarbonRibbon;
                case TSPLPrinterState.OutOfRibbonAndOutOfPaper:
                    return PrinterError.OutOfCarbonRibbon;
                case TSPLPrinterState.OutOfRibbonAndOutOfPaperAndHeadOpened:
                    return PrinterError.OutOfCarbonRibbon;
                case TSPLPrinterState.Pause:
                    return PrinterError.NoError;
                case TSPLPrinterState.Printing:
                    return PrinterError.NoError;
                case TSPLPrinterState.OtherError:
                    return PrinterError.UnknowError;
            }

            return null;
        }

        /// <summary>
        /// 等待打印机准备完毕
        /// </summary>
        /// <param name="timeOut"></param>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            // Every path returns after a single status poll. The result is true for Normal, Pause
            // or Printing, and for a reply that is missing or not exactly one byte (after a 300 ms
            // sleep). It is false for any other status byte, which is kept in _state for
            // GetLastError.
            int time = 0;
            while (time < timeOut)
            {
                byte[] response = UsbDevice.WriteAndRead(TSPLCmdBytes.GetState, 2000);
                if (response != null && response.Length == 1)
                {
                    byte state = response[0];

                    if (state == (byte)TSPLPrinterState.Normal)
                    {
                        _state = TSPLPrinterState.Normal;
                        return true;
                    }
                    else if (state != (byte)TSPLPrinterState.Pause && state != (byte)TSPLPrinterState.Printing)
                    {
                        _state = (TSPLPrinterState)state;

                        return false;
                    }
                }
                else
                {
                    Thread.Sleep(300);

                    return true;
                }

                Thread.Sleep(30);

                time += 30;

                return true;
            }
            return true;
        }
        #endregion
    }
}
