/*
 * Configures a USB ESC printer model by overriding base defaults: its name, left, top and right
 * margins, a 48-unit maximum print width, right-aligned print position, icon and series. It also
 * allows up to 20 state-query attempts.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class C52DC : ESCPrinter
    {
        public C52DC(string vid, string pid)
            : base(vid, pid) { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "C52DC";
            DefaultMarginLeft = 1;
            DefaultMarginTop = 0.25;
            DefaultMarginRight = 1;
            MaxPrintWidth = 48;
            IconPath = "pack://application:,,,/Print;component/Images/PT51.png";
            PrintPosition = PrintPosition.Right;
            SeriesType = PrinterSeriesType.PT50Series;
        }

        protected override int GetMaxTryGetStateCount()
        {
            return 20;
        }
    }
}
