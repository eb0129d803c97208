/*
 * Fallback profile with an empty name and the Unknow series type. It sets zero margins, a print
 * width cap of 50, left paper position and a 50×30 label. It lists no models, because it inherits
 * the empty GetPrinters.
 */
namespace Print.Series
{
    /// <summary>
    /// 未知型号参数
    /// </summary>
    public class UnKnowSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            Name = "";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            MaxPrintWidth = 50;
            IconPath = "pack://application:,,,/Print;component/Images/PT50.png";
            PaperPosition = PrintPosition.Left;
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.Unknow;
            ID = ((int)PrinterSeriesType).ToString();
        }
    }
}
