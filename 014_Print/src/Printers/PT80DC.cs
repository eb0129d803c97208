/*
 * Describes the PT-80DC model on the ESCPrinter2 base, with left margin 2, top and right 0, a 72
 * mm maximum width, right alignment and the PT80 series.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT80DC : ESCPrinter2
    {
        public PT80DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // 默认指定一个打印机型号，在绑定打印机时才能显示该型号（并且可选择），否则找不到该型号：
            DefaultName = "PT-80DC";

            // 设置打印参数的默认值：
            DefaultMarginLeft = 2; //USB模式  会有半个字的间距
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;

            // 设置最大打印宽度（毫米）：
            MaxPrintWidth = 72;
            // Right alignment, as in PT112DC and the PT50-series models.
            this.PrintPosition = PrintPosition.Right;

            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/Images/80.png";
            SeriesType = PrinterSeriesType.PT80Series;
        }
    }
}
