/*
 * Describes the PT-210E, a small-buffer ESC printer that can report its paper size. Before each
 * task it sends the item's density, speed, margin and cut mode. It builds the bitmap to print by
 * rotating the item's image and placing it with the item's offsets, then clips wide labels to a
 * fixed 12 mm window.
 */
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Permissions;
using System.Collections.Generic;
using norlenex.Util;
using norlenex.USB;
using norlenex.Print.Series;
using norlenex.Print.Printers.Categorys;

namespace norlenex.Print.Printers
{
    /// <summary>
    /// PT210E型号打印机
    /// </summary>
    public class PT210E : SmallBufferESCPrinter, IGetPaperSizeEnabledPrinter
    {
        public PT210E(string vid, string pid)
            : base(vid, pid)
        {

        }

        /// <summary>
        /// 默认属性
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT-210E";
            SeriesType = PrinterSeriesType.PT3100Series;
            IconPath = "pack://application:,,,/Print;component/Images/PT210E.png";
            PixelCountPerMM = 8;
        }

        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            SetPrintDensity(printTask.PrintItem.Density);
            SetPrintSpeed(printTask.PrintItem.Speed);
            SetMargin(printTask.PrintItem.Margin);
            SetIsAutoCut(printTask.PrintItem.IsAutoCut);
        }

        /// <summary>
        /// The two reply bytes are read low byte first: {0x30, 0x01} gives 48 + 1 × 256 = 304. Any
        /// reply that is not exactly two bytes gives null.
        /// </summary>
        public Nullable<double> GetPaperSize()
        {
            UsbDevice.ClearReadChannel();
            byte[] response = UsbDevice.WriteAndRead(GetPaperSizeCommand, 2000);
            if (response != null && response.Length == 2)
            {
                return response[0] + response[1] * 256;
            }
            return null;
        }
        /// <summary>
        /// The two cut commands differ only in their last byte.
        /// </summary>
        private static readonly byte[] AutoCutCommand = new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x3A, 0x30, 0x00 };
        private static readonly byte[] NoCutCommand = new byte[] { 0x1D, 0x28, 0x4B, 0x03, 0x00, 0x3A, 0x30, 0x01 };
        private static readonly byte[] SetMarginCommand = new byte[] { 0x1d, 0x28, 0x4b, 0x04, 0x00, 0x39, 0x30 };
        private static readonly byte[] GetPaperSizeCommand = new byte[] { 0x1d, 0x28, 0x48, 0x02, 0x00, 0x35, 0x30 };

        /// <summary>
        /// The margin is converted to dots and truncated, then sent low byte first: 2.5 at 8 dots
        /// per mm is 20, sent as 0x14, 0x00.
        /// </summary>
        protected virtual void SetMargin(double margin)
        {
            List<byte> result = new List<byte>();
            result.AddRange(SetMarginCommand);
            int needValue = (int)(margin * PixelCountPerMM);
            byte minValue = (byte)(needValue % 256);
            byte maxValue = (byte)(needValue / 256);
            result.Add(minValue);
            result.Add(maxValue);
            UsbDevice.Write(result.ToArray(), 10000);
        }
        protected virtual void SetIsAutoCut(bool isAutoCut)
        {
            if (isAutoCut)
            {
                UsbDevice.Write(AutoCutCommand, 10000);
            }
            else
            {
                UsbDevice.Write(NoCutCommand, 10000);
            }
        }

        protected override IImage GetActualPrintBitmap(PrintItem printItem)
        {
            // 打印机210E存在问题
            TransformImage bitmap = null;
            // Rotate90 items are turned 270 degrees with the offsets swapped: OffsetX feeds
            // OffsetY, and minus OffsetY feeds OffsetX. The canvas grows by those offsets on the
            // swapped sides. Every other direction, Rotate270 included, is turned 180 degrees.
            if (printItem.Direction == PrintDirection.Rotate90)
            {
                bitmap = new TransformImage(printItem.Image);
                bitmap.Direction = ImageDirection.Rotate270;
                bitmap.OffsetY = (int)(printItem.OffsetX * PixelCountPerMM);
                bitmap.OffsetX = (int)(-printItem.OffsetY * PixelCountPerMM);
                bitmap.Width = printItem.Image.Height + bitmap.OffsetX;
                bitmap.Height = printItem.Image.Width + bitmap.OffsetY;
            }
            else
            {
                bitmap = new TransformImage(printItem.Image);
                bitmap.Direction = ImageDirection.Rotate180;
                bitmap.OffsetX = (int)(printItem.OffsetX * PixelCountPerMM);
                bitmap.OffsetY = (int)(printItem.OffsetY * PixelCountPerMM);
                // Canvas size is image size plus offset in dots: a 200-pixel-wide image with
                // OffsetX 1.5 gives 12 + 200 = 212.
                bitmap.Width = printItem.Image.Width + bitmap.OffsetX;
                bitmap.Height = printItem.Image.Height + bitmap.OffsetY;
            }
            double printWidth = printItem.Width;
            // For rotated items, the item's Height is the value compared against 9.
            if (printItem.Direction == PrintDirection.Rotate90 || printItem.Direction == PrintDirection.Rotate270)
            {
                printWidth = printItem.Height;
            }
            //打印大纸，打印机000，所以固定12mm
            if (printWidth > 9)
            {
                TransformImage t = new TransformImage(bitmap);
                t.OffsetX += (int)(1 * PixelCountPerMM);
                t.Width = (int)(12 * PixelCountPerMM);
                bitmap = t;
            }

            return bitmap;
        }


    }


}
