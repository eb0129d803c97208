/*
 * Describes the PT-63DC model as an ESCPrinter with left margin 2, no top or right margin, a 48 mm
 * width, the 66 icon and the PT66 series.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT63DC : ESCPrinter
    {
        public PT63DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            // Base defaults come first; the values below override them.
            base.InitializeDefaultProperty();

            // 默认指定一个打印机型号，在绑定打印机时才能显示该型号（并且可选择），否则找不到该型号：
            DefaultName = "PT-63DC";

            // 设置打印参数的默认值：
            DefaultMarginLeft = 2;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;

            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/Images/66.png";

            // 设置最大打印宽度（毫米）：
            MaxPrintWidth = 48;
            SeriesType = PrinterSeriesType.PT66Series;
        }
    }
}
