/*
 * Turns a print item into TSPL command bytes for a USB label printer and tracks that printer's
 * status. GetActualPrintItem rotates the source image and sizes it in dots. GetPrintData gets the
 * final bitmap and ImageToPrintContent packs it into a SIZE/SPEED/DENSITY/BITMAP header, one bit
 * per pixel in row-major bytes, and a PRINT trailer. Every Send first polls the printer through
 * WaitForPrinterReady, which records any non-ready status byte in _state. GetLastError maps that
 * stored status to a PrinterError, so it reflects only the most recent poll.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using norlenex.Util;
using norlenex.USB;
namespace norlenex.Print
{
    public class TSPLPrinter : USBPrinter
    {
        /// <summary>
        /// Last status read by WaitForPrinterReady (busy codes 0x10/0x20 leave it unchanged); until
        /// the first poll it holds the enum's default value.
        /// </summary>
        private TSPLPrinterState _state;

        public TSPLPrinter(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            // Runs after the base defaults so the TSPL mode replaces whatever mode the base
            // assigned.
            PrintCmdMode = PrintCmdMode.TSPL;
        }

        /// <summary>
        /// Copies the print settings into a new item and wraps the image in a TransformImage that
        /// applies the rotation and the size in dots.
        /// </summary>
        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            var result = new PrintItem();
            var _tBitmap = new TransformImage(printItem.Image);
            result.Density = printItem.Density;
            result.Speed = printItem.Speed;
            result.PagerGapType = printItem.PagerGapType;
            result.Width = printItem.Width;
            result.OffsetX = printItem.OffsetX;
            result.OffsetY = printItem.OffsetY;
            result.Height = printItem.Height;
            // A 90 or 270 degree turn swaps the item's Width and Height so they describe the
            // rotated label; 180 keeps them, and Normal sets no image direction.
            switch (printItem.Direction)
            {
                case PrintDirection.Rotate270:
                    _tBitmap.Direction = ImageDirection.Rotate270;
                    result.Width = printItem.Height;
                    result.Height = printItem.Width;
                    break;
                case PrintDirection.Rotate90:
                    _tBitmap.Direction = ImageDirection.Rotate90;
                    result.Width = printItem.Height;
                    result.Height = printItem.Width;
                    break;
                case PrintDirection.Rotate180:
                    _tBitmap.Direction = ImageDirection.Rotate180;
                    break;
            }

            // Sizes are rounded up to whole dots; for example, at 8 dots per mm a 40.2 mm width
            // gives ceil(321.6) = 322 dots.
            var width = (int)Math.Ceiling(result.Width * PixelCountPerMM);
            var height = (int)Math.Ceiling(result.Height * PixelCountPerMM);
            // Offsets come from the unrotated item and are truncated, not rounded up, to whole
            // dots.
            var xPix = (int)(printItem.OffsetX * PixelCountPerMM);
            var yPix = (int)(printItem.OffsetY * PixelCountPerMM);
            _tBitmap.OffsetX = xPix;
            _tBitmap.OffsetY = yPix;
            _tBitmap.Width = width;
            // The vertical offset is added to the image height, while the width is not extended by
            // the horizontal offset.
            _tBitmap.Height = height + _tBitmap.OffsetY;
            result.Image = _tBitmap;
            return result;
        }

        /// <summary>
        /// Sizes are taken as 8 dots per mm with integer division: a 320 x 200 dot image with y = 0
        /// gives "SIZE 40 mm,25 mm" and "BITMAP x,y,40,200,0,". The BITMAP width is in bytes, so a
        /// 323 dot width also gives 40.
        /// </summary>
        protected virtual string GetSettingString(int x, int y, IImage bmp, int speed, int density, PaperGapType gapType)
        {
            var width = bmp.Width / 8;
            var height = (bmp.Height + y) / 8;
            var realWidth = bmp.Width / 8;
            var realHeight = bmp.Height;

            return $"SIZE {width} mm,{height} mm\r\nDIRECTION 0,0\r\nSET GAP ON\r\nCLS\r\nSPEED {speed}\r\nDENSITY {density}\r\nBITMAP {x},{y},{realWidth},{realHeight},0,";
        }

        /// <summary>
        /// The result is the header from GetSettingString, the packed raster, then the PRINT
        /// trailer, concatenated in that order.
        /// </summary>
        protected byte[] ImageToPrintContent(int x, int y, IImage bmp, int speed, int density, PaperGapType gapType)
        {
            var width = bmp.Width / 8;
            var height = (bmp.Height + y) / 8;

            // Bit masks for the 8 pixels in a byte, with the leftmost pixel in the most
            // significant bit.
            int[] flag = { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };
            var realWidth = bmp.Width / 8;
            var realHeight = bmp.Height;
            List<byte> resultData = new List<byte>();

            var setting = GetSettingString(x, y, bmp, speed, density, gapType);
            Log.Debug(setting);
            resultData.AddRange(System.Text.Encoding.Default.GetBytes(setting));

            var widthLoop = realWidth * 8;
            // One byte per 8 pixels on each row. Columns past realWidth * 8 are not encoded.
            var imageData = new byte[bmp.Height * realWidth];
            var index = 0;
            for (var m = 0; m < bmp.Height; m++)
            {
                var j = 0;
                var n = 0;
                for (var i = 0; i < realWidth; i++)
                {
                    var val = 0;
                    for (var c = 0; c < 8 && (n < bmp.Width); c++)
                    {
                        var color = bmp.GetColor(n, m);
                        // Only the red channel is tested. A pixel with red above 106, or a fully
                        // transparent pixel, sets its bit, so dark opaque pixels stay 0.
                        if (color.R > 106 || color.A == 0)
                        {
                            var value = flag[c];
                            val = val + value;
                        }

                        n++;
                        j += 3;
                    }
                    imageData[index] = (byte)val;
                    index++;
                }
            }
            resultData.AddRange(imageData);
            // The raster ends where the CRLF before PRINT begins.
            var end = System.Text.Encoding.Default.GetBytes("\r\nPRINT 1, 1\r\n");
            resultData.AddRange(end);
            return resultData.ToArray();
        }

        public override byte[] GetPrintData(PrintItem printItem)
        {
            var bmp = GetActualPrintBitmap(printItem);
            // The bitmap is placed at dot 0,0, so any offset must already be part of the image.
            return ImageToPrintContent(0, 0, bmp, printItem.Speed, printItem.Density, printItem.PagerGapType);
        }

        protected override PrinterError Send(List<byte[]> packages)
        {
            // Blocks until the status poll returns; base.Send runs whatever the poll returns, and
            // the poll refreshes _state for GetLastError.
            WaitForPrinterReady();
            return base.Send(packages);
        }

        public override PrinterError? GetLastError()
        {
            // A combined fault reports one error, with ribbon taking precedence over paper, and
            // paper over the lid. Pause and Printing count as no error, and a status byte that is
            // not a named member gives null.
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
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sends the GetState query and waits up to 2000 ms for a reply. Every branch returns on
        /// the first pass, so timeOut only decides whether the loop runs at all; with timeOut &lt;=
        /// 0 the method returns true without polling.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            int _tTimeout = 0;
            while (_tTimeout < timeOut)
            {
                var bytes = UsbDevice.WriteAndRead(TSPLCmdBytes.GetState, 2000);
                // Only a one-byte reply is read as a status. No reply or any other length sleeps
                // 300 ms and reports ready.
                if (bytes != null && bytes.Length == 1)
                {
                    var state = bytes[0];
                    if (state == 0)
                    {
                        _state = TSPLPrinterState.Normal;
                        return true;
                    }
                    else if (state == 0x10 || state == 0x20)
                    {
                        // Busy status (0x10 or 0x20): waits 30 ms and reports ready without
                        // changing _state.
                        Thread.Sleep(30);
                        _tTimeout += 30;
                        return true;
                    }
                    else
                    {
                        // Any other byte is stored as-is, even if it is not a named member of the
                        // enum, and the method reports not ready.
                        _state = (TSPLPrinterState)state;
                        return false;
                    }
                }
                else
                {
                    Thread.Sleep(300);
                    return true;
                }
            }

            return true;
        }
    }
}
