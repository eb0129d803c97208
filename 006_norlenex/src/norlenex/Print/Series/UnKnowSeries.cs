/*
 * Fallback profile for an unrecognised series: an empty name, ID "-1", zero margins, a print width
 * of 50, left paper position and a 50 by 30 default label. GetPrinters is not overridden, so it
 * reports no models.
 */
using norlenex.Util;


namespace norlenex.Print.Series
{
    public class UnKnowSeries : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            Name = "";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            MaxPrintWidth = 50;
            IconPath = "avares://norlenex.Print/Images/PT50.png";
            PaperPosition = PrintPosition.Left;
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.Unknow;
            ID = (-1).ToString();//serie.id
        }
    }
}
