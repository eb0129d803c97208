/*
 * Builds on ESCPrinter's defaults, then sets a name, a 2.5 left margin, a 48 print width, an icon
 * and a series type. That series type's model list contains this same name.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    /// <summary>
    /// C-60DC
    /// </summary>
    public class C60DC : ESCPrinter
    {
        public C60DC(string vid, string pid) : base(vid, pid)
        {

        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "C-60DC";
            DefaultMarginLeft = 2.5;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            MaxPrintWidth = 48;
            SeriesType = PrinterSeriesType.PT66Series;
        }
    }
}
