/*
 * Configures a USB ESC printer model through base defaults only: zero margins, a 72-unit maximum
 * print width, its icon and its series. All printing and status logic comes from ESCPrinter.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT30 : ESCPrinter
    {
        public PT30(string vid, string pid)
            : base(vid, pid)
        { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            DefaultName = "PT30";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            MaxPrintWidth = 72;
            IconPath = "pack://application:,,,/Print;component/Images/PT50.png";
            SeriesType = PrinterSeriesType.PT80Series;
        }
    }
}
