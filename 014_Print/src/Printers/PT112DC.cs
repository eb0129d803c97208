/*
 * Builds on PT82DC: its InitializeDefaultProperty first applies the PT82DC values, then widens the
 * print range to 40–110 mm, moves the margin to the right side (3), right-aligns printing and
 * swaps the icon; LoadSetting only defers to the base.
 */
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT112DC : PT82DC
    {
        public PT112DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // 默认指定一个打印机型号，在绑定打印机时才能显示该型号（并且可选择），否则找不到该型号：
            DefaultName = "PT-112DC";

            // 设置打印参数的默认值：
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            DefaultMarginRight = 3;
            // Raises the PT82DC maximum of 80 mm and its minimum of 20 mm.
            MaxPrintWidth = 110;
            MinPrintWidth = 40;
            PrintPosition = PrintPosition.Right;
            // 设置界面上的图标：
            IconPath = "pack://application:,,,/Print;component/Images/112.png";

            SeriesType = PrinterSeriesType.PT80Series;
        }

        public override void LoadSetting(PrinterSetting printerSetting)
        {
            base.LoadSetting(printerSetting);
        }
    }
}
