/*
 * Sets the PT-50 series profile, which PrinterSeriesTypes returns as the default series type: a
 * print width of 50, right paper position, default margins of 10 and a 50 by 30 default label.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT50Series : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            // Label size limits are not overridden, so they stay at the shared range of 10 to 999
            // mm.
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-50*";
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            MaxPrintWidth = 50;
            IconPath = "avares://norlenex.Print/Images/PT50.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.PT50Series;
            ID = ((int)PrinterSeriesType.PT50Series).ToString();//serie.id
        }
        
        public override List<string> GetPrinters()
        {
            return new List<string> { "50DC", "51DC", "52DC", "55DC", "56DC" };
        }
    }
}
