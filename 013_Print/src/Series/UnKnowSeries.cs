/*
 * Series for the unknown type, with zero margins, a 50 print width, paper on the left and a 50 by
 * 30 default label. It keeps the base GetPrinters, which returns an empty list.
 */
namespace Print.Series
{
    public class UnKnowSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            Name = "未知型号";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            MaxPrintWidth = 50;
            IconPath = "pack://application:,,,/Print;component/Images/PT50.png";
            PaperPosition = PrintPosition.Left;
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.Unknow;
            ID = ((int)CapitalTypeExternal.UnKnown).ToString();
        }
    }
}
