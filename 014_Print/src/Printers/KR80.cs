/*
 * Describes the KR80 model as an ESCPrinter with left margin 1, no top or right margin, a print
 * width bounded to 20–80 mm and the PT80 series; PT82DC uses these same values and the same icon.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    /// <summary>
    /// KR-80无光标打印机详细设置
    /// </summary>
    public class KR80 : ESCPrinter
    {
        public KR80(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // 默认指定一个打印机型号，在绑定打印机时才能显示该型号（并且可选择），否则找不到该型号：
            DefaultName = "KR80";

            // 设置打印参数的默认值：
            DefaultMarginLeft = 1;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;

            // 设置最大打印宽度（毫米）：
            MaxPrintWidth = 80;
            MinPrintWidth = 20;

            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/Images/82DC.png";
            SeriesType = PrinterSeriesType.PT80Series;
        }
    }
}
