/*
 * Describes the T3210 wide printer, also named T32Series, with label sizes from 10 to 2000, a 256
 * mm width, centred printing and a display name that marks USB mode. Unlike T3200 it sets no
 * density range or Custom command mode, so those keep their base values.
 */
using Print.Printers.Categorys;
using Utils;
using Common.Apps;
using Print.Series;
using Common;

namespace Print.Printers
{
    public class T3210 : WidePrinter
    {
        public T3210(string vPath) : base(vPath)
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
            MaxPrintWidth = 256;
            this.PrintPosition = PrintPosition.Center;

            MinLabelHeight = 10;
            MinLabelWidth = 10;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultMarginRight = -1;

            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/" + AppResHelper.CombinePathWithAttachAppCode("Images/",
                "T3200.png");
            SeriesType = PrinterSeriesType.WidePrinterSeries;
        }


        /// <summary>
        /// Appends "(usb)" to DefaultName only when PrintMode is Usb, e.g. T32Series(usb); every
        /// other mode shows DefaultName unchanged.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (this.PrintMode == PrintMode.Usb)
                {
                    return DefaultName + "(usb)";
                }
                else
                {
                    return DefaultName;
                }
            }
        }
    }
}
