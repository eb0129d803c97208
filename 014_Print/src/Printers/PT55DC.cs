/*
 * Describes the PT-55DC model as an ESCPrinter in the PT50 series with margins of 1, 0.25 and 1
 * and a 48 mm width; unlike PT50DC it does not set PrintPosition, so the base alignment stays.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT55DC : ESCPrinter
    {
        public PT55DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // 默认指定一个打印机型号，在绑定打印机时才能显示该型号（并且可选择），否则找不到该型号：
            DefaultName = "PT-55DC";

            // 设置打印参数的默认值：
            DefaultMarginLeft = 1;
            DefaultMarginTop = 0.25;
            DefaultMarginRight = 1;
            MaxPrintWidth = 48;

            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/Images/55DC.png";

            SeriesType = PrinterSeriesType.PT50Series;
        }
    }
}
