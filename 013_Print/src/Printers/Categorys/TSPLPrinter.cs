/*
 * Prints through TSPL text commands. GetActualPrintItem fits the image to the label size in
 * pixels, applying rotation and offset. ImageToPrintContent renders it into one command block: a
 * SIZE/SPEED/DENSITY header, a raw BITMAP and a PRINT line. Send waits for the printer first, and
 * WaitForPrinterReady stores the status byte in _state, which GetLastError maps to a PrinterError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using USB;
using Utils;

namespace Print.Printers.Categorys
{
    public class TSPLPrinter : USBPrinter
    {
        /// <summary>
        /// Last status byte recorded by WaitForPrinterReady; starts as Normal.
        /// </summary>
        TSPLPrinterState _state = TSPLPrinterState.Normal;

        public TSPLPrinter(string vPath) : base(vPath)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.PrintCmdMode = PrintCmdMode.TSPL;
        }

        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            PrintItem printItemTemp = new PrintItem();

            var bmp = new TransformImage(printItem.Image);

            printItemTemp.Density = printItem.Density;  //打印浓度值,最大为15级
            printItemTemp.Speed = printItem.Speed;  //打印速度
            printItemTemp.PagerGapType = printItem.PagerGapType; //缝隙类型
            printItemTemp.Width = printItem.Width;  //标签纸宽度
            printItemTemp.OffsetX = printItem.OffsetX; //打印的X轴偏移量
            printItemTemp.OffsetY = printItem.OffsetY; //打印的Y轴偏移量

            printItemTemp.Height = printItem.Height;  //标签纸高度

            // A 90 or 270 degree turn swaps width and height, so a 40 × 30 mm item becomes 30 × 40
            // mm; 180 degrees keeps the size.
            if (printItem.Direction == PrintDirection.Rotate270)
            {
                bmp.Direction = ImageDirection.Rotate270;
                printItemTemp.Width = printItem.Height;
                printItemTemp.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate90)
            {
                bmp.Direction = ImageDirection.Rotate90;
                printItemTemp.Width = printItem.Height;
                printItemTemp.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate180)
            {
                bmp.Direction = ImageDirection.Rotate180;
            }

            // Millimetres become pixels, rounded up: if PixelCountPerMM is 8, 40.1 mm gives 321
            // pixels. The offsets are truncated instead, and the height grows by the Y offset in
            // pixels.
            int width = (int)Math.Ceiling(printItemTemp.Width * PixelCountPerMM);  //像素点个数
            int height = (int)Math.Ceiling(printItemTemp.Height * PixelCountPerMM);  // 像素点个数

            bmp.OffsetX = (int)(printItem.OffsetX * PixelCountPerMM);
            bmp.OffsetY = (int)(printItem.OffsetY * PixelCountPerMM);

            bmp.Width = width;
            bmp.Height = height + bmp.OffsetY;  // 纸张物理尺寸

            printItemTemp.Image = bmp;

            return printItemTemp;
        }

        /// <summary>
        /// The SIZE values are pixel counts divided by 8, with y added to the height. A 320 × 240
        /// bitmap at y 0 gives SIZE 40 mm,30 mm and BITMAP x,y,40,240,0, and the raw bytes follow
        /// directly.
        /// </summary>
        protected virtual string GetSettingString(int x, int y, IImage bmp, int speed, int density, PaperGapType gapType)
        {
            int pageWidth = bmp.Width / 8;
            int pageHeight = (bmp.Height + y) / 8;
            int bytesPerLine = bmp.Width / 8;
            int linesCount = bmp.Height;

            string setting = string.Format("SIZE {0} mm,{1} mm\r\nDIRECTION 0,0\r\nSET GAP ON\r\nCLS\r\nSPEED {2}\r\nDENSITY {3}\r\nBITMAP {4},{5},{6},{7},0,", pageWidth, pageHeight, speed, density, x, y, bytesPerLine, linesCount);
            return setting;
        }

        /// <summary>
        /// Packs each row one bit per pixel, most significant bit first. A bit is set when the red
        /// channel is above 106 or the pixel is fully transparent, so light pixels get 1, the
        /// reverse of the ESC packing. Columns past the last full byte are not sent.
        /// </summary>
        protected byte[] ImageToPrintContent(int x, int y, IImage bmp, int speed, int density, PaperGapType gapType)
        {
            int pageWidth = bmp.Width / 8;   // 纸张宽度
            int pageHeight = (bmp.Height + y) / 8;  // 纸张字节长度 加 Y轴偏移量

            int[] magicNumberArray = { 128, 64, 32, 16, 8, 4, 2, 1 };

            int bytesPerLine = bmp.Width / 8;
            int linesCount = bmp.Height;

            List<byte> rawDataList = new List<byte>(); //最原始的字节数组
            string setting = GetSettingString(x, y, bmp, speed, density, gapType);

            Utils.LogUtil.Debug(setting);

            rawDataList.AddRange(Encoding.Default.GetBytes(setting));

            byte[] imageData = new byte[bmp.Height * bytesPerLine];
            int index = 0;
            for (int FI = 0; FI < bmp.Height; FI++)
            {
                int rgbCount = 0;
                int colorPointCount = 0; //剩余多少点不读数

                for (int s = 0; s < bytesPerLine; s++)
                {
                    int byteValue = 0;
                    for (int d = 0; d < 8 && colorPointCount < bmp.Width; d++)
                    {
                        Color pointColor = bmp.GetColor(colorPointCount, FI);
                        if (pointColor.R > 106 || pointColor.A == 0)
                        {
                            int aByteValue = magicNumberArray[d];
                            byteValue += aByteValue;
                        }

                        colorPointCount++;
                        rgbCount += 3;
                    }

                    imageData[index] = (byte)byteValue;
                    index++;
                }
            }

            rawDataList.AddRange(imageData);
            // The bitmap bytes end the BITMAP command, and the PRINT line closes the block.
            byte[] printBytes = Encoding.Default.GetBytes("\r\nPRINT 1, 1\r\n");
            rawDataList.AddRange(printBytes);

            return rawDataList.ToArray();
        }

        public override byte[] GetPrintData(PrintItem printItem)
        {
            IImage bmp = GetActualPrintBitmap(printItem);
            // x and y are always 0 here, so any offset must come from the bitmap itself.
            var completeCmd = ImageToPrintContent(0, 0, bmp, printItem.Speed, printItem.Density, printItem.PagerGapType);
            return completeCmd;
        }

        /// <summary>
        /// Waits up to 60 s for a ready status, then sends whatever the result.
        /// </summary>
        protected override PrinterError Send(List<byte[]> packages)
        {
            WaitForPrinterReady(60000);
            return base.Send(packages);
        }

        public override PrinterError? GetLastError()
        {
            // A combined state is reported by one cause, in this order: ribbon, then paper, then
            // open head, then jam. Pause and Printing count as no error, and the last four states
            // give null.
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
                case TSPLPrinterState.ColorBlockFailed:
                    break;
                case TSPLPrinterState.DataISUpper:
                    break;
                case TSPLPrinterState.TagLifted:
                    break;
                case TSPLPrinterState.Copying:
                    break;
            }
            return null;
        }

        /// <summary>
        /// A one-byte Normal reply gives true, and any other byte except Pause and Printing is
        /// stored in _state and gives false. A Pause or Printing reply, or a missing or longer
        /// reply, also returns true after a short sleep, so the method returns on its first poll.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60 * 1000)
        {
            int passedTime = 0;
            while (passedTime < timeOut)
            {
                var data = UsbDevice.WriteAndRead(TSPLCmdBytes.GetState, 2000);
                if (data != null && data.Length == 1)
                {
                    var b = data[0];
                    if (b == (byte)TSPLPrinterState.Normal)
                    {
                        _state = TSPLPrinterState.Normal;
                        return true;
                    }
                    else if (b != (byte)TSPLPrinterState.Pause
                        && b != (byte)TSPLPrinterState.Printing)
                    {
                        _state = (TSPLPrinterState)b;
                        return false;
                    }
                }
                else
                {
                    Thread.Sleep(300);
                    return true;
                }
                Thread.Sleep(30);
                passedTime += 30;
                return true;
            }

            return true;
        }
    }
}
