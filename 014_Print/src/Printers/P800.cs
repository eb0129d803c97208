/*
 * Describes a printer that receives rendered raster rows as ESC commands. After the base setup it
 * sets zero margins, 8 pixels per mm and a 48 mm width. It does nothing at task start, and it
 * packs the item's image into one print-line command per pixel row.
 */
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Windows.Media;
using Common.Apps;
using Utils;
using Print.Series;
using Print.Printers.Categorys;

namespace Print.Printers
{
    /// <summary>
    /// 驱动器P800，要自己渲染
    /// </summary>
    public class P800 : ESCPrinter
    {
        public P800(string vpath)
            : base(vpath)
        {
        }

        /// <summary>
        /// Overridden with an empty body, so nothing is sent when a task begins.
        /// </summary>
        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
        }
        /// <summary>
        /// 默认属性
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "P800";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
            PixelCountPerMM = 8;
            MaxPrintWidth = 48;  //mm
            SeriesType = PrinterSeriesType.DriverSeries;
        }

        public override byte[] GetPrintData(PrintItem printItem)
        {
            PrintItem actualItem = GetActualPrintItem(printItem);
            // Bytes per row, rounded up: a 20-pixel row needs 3 bytes, and the last byte holds 4
            // pixels plus 4 zero bits.
            double widthByte = Math.Ceiling(actualItem.Image.Width / 8.0);
            List<byte> result = new List<byte>();
            int[] values = new int[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
            IImage image = actualItem.Image;
            for (int y = 0; y < image.Height; y++)
            {
                result.AddRange(ESCCommandBytes.PrintLine);
                // The count is written as one byte, so it covers rows of up to 255 bytes (2040
                // pixels). A 48 mm width at 8 pixels per mm is 384 pixels, or 48 bytes.
                result.Add((byte)widthByte);
                int tempX = 0;
                for (int i = 0; i < widthByte; i++)
                {
                    int n = 0;
                    for (int j = 0; j < 8 && tempX < image.Width; j++, tempX++)
                    {
                        Drawing.Color color = image.GetColor(tempX, y);
                        // A pixel sets its bit when it is not fully transparent and at least one
                        // channel is below 150. Bits are filled most significant first, so the
                        // first pixel of each group is 0x80.
                        if (color.A > 0)
                        {
                            if (!(color.R >= 150 && color.G >= 150 && color.B >= 150))
                            {
                                int value = (int)values[j];
                                n += value;
                            }
                        }
                    }
                    result.Add((byte)n);
                }
            }
            return result.ToArray();
        }

    }
}
