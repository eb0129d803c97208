/*
 * Describes the T3200 wide printer, named T32Series, with density 0–18 defaulting to 5, label
 * sizes from 60 to 2000, a 256 mm width and centred printing in Custom command mode. Its image
 * step centres narrow images on a 200 mm canvas.
 */
using System;
using System.Drawing;
using Print.Printers.Categorys;
using Print.Series;
using Utils;

namespace Print.Printers
{
    public class T3200 : WidePrinter
    {
        public T3200(string vPath) : base(vPath)
        {
        }

        /// <summary>
        /// 初始化默认属性，默认值是指打印机未绑定或上次没有使用该绑定，或读取缓冲文件失败时重新设置就会调用该方法
        /// 继承后重新设置属性的默认值
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // 默认指定一个打印机型号，在绑定打印机时才能显示该型号（并且可选择），否则找不到该型号：
            DefaultName = "T32Series";
            DefaultDensity = 5;
            MinDensity = 0;
            MaxDensity = 18;
            MaxPrintWidth = 256;
            this.PrintPosition = PrintPosition.Center;

            MinLabelHeight = 60;
            MinLabelWidth = 60;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultMarginRight = -1;

            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/" + Common.Apps.AppResHelper.CombinePathWithAttachAppCode("Images/",
                "T3200.png");

            this.PrintCmdMode = PrintCmdMode.Custom;
            SeriesType = PrinterSeriesType.WidePrinterSeries;
        }

        protected override IImage GetActualPrintBitmap(PrintItem printItem)
        {
            printItem = this.GetActualPrintItem(printItem);
            TransformImage image = new TransformImage(printItem.Image);
            // The target width is 200 mm in pixels; a narrower image gets half the gap added on
            // the left, rounded down, and the width rounded up. E.g. at 8 pixels per mm, 1600 −
            // 1000 leaves 600, so OffsetX grows by 300 and the width becomes 1600; wider images
            // keep their size.
            double widthPixel = 200 * PixelCountPerMM; //最大像素点
            double t = widthPixel - image.Width;
            if (t > 0)
            {
                image.OffsetX += (int)Math.Floor(t / 2);
                image.Width = (int)Math.Ceiling(widthPixel);
            }
            return image;
        }
    }
}
