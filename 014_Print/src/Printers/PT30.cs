/*
 * Configures an ESCPrinter subclass with zero left, top and right default margins, a maximum print
 * width of 72, the PT50 icon and the PT80 series type; all other behavior is inherited from
 * ESCPrinter.
 */
using Print.PrintCmds;
using Print.Printers.Categorys;
using Print.Series;
using USB;
using Utils;

namespace Print.Printers
{
    public class PT30 : ESCPrinter
    {
        public PT30(string vPath) : 
            base(vPath)
        {
        }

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
