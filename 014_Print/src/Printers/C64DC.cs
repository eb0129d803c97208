/*
 * Describes the C64DC model as an ESCPrinter: after the base defaults it sets left margin 2, top
 * margin 0, a 48 mm width, the 66 icon and the PT66 series, while right margin and alignment keep
 * their base values.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class C64DC : ESCPrinter
    {
        public C64DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            DefaultName = "C64DC";
            DefaultMarginLeft = 2;
            DefaultMarginTop = 0;

            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            MaxPrintWidth = 48;
            SeriesType = PrinterSeriesType.PT66Series;
        }
    }
}
