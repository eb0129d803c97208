/*
 * Describes the SP-60 model as an ESCPrinter with left margin 2, top and right 0, a 48 mm width
 * and the 66 icon; it sets no SeriesType, so the base value applies.
 */
using norlenex.Print.Printers.Categorys;

namespace norlenex.Print.Printers
{
    public class SP60 : ESCPrinter
    {
        public SP60(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // 默认指定一个打印机型号，在绑定打印机时才能显示该型号（并且可选择），否则找不到该型号：
            DefaultName = "SP-60";

            // 设置打印参数的默认值：
            DefaultMarginLeft = 2;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;

            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/Images/66.png";

            // 设置最大打印宽度（毫米）：
            MaxPrintWidth = 48;
        }
    }
}
