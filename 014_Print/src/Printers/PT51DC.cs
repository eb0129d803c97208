/*
 * Describes the PT-51DC model as an ESCPrinter with left and right margins of 1, top margin 0.25,
 * a 48 mm width, right alignment and the PT50 series; C51DC and C56DC use the same values and
 * icon.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT51DC : ESCPrinter
    {
        public PT51DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // 默认指定一个打印机型号，在绑定打印机时才能显示该型号（并且可选择），否则找不到该型号：
            DefaultName = "PT-51DC";

            // 设置打印参数的默认值：
            DefaultMarginLeft = 1;
            DefaultMarginTop = 0.25;
            DefaultMarginRight = 1;
            MaxPrintWidth = 48;

            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/Images/PT51.png";
            SeriesType = PrinterSeriesType.PT50Series;
            this.PrintPosition = PrintPosition.Right;
        }
    }
}
