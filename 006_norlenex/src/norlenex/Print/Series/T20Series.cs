/*
 * Sets the T20 series profile. It matches PT66Series in margins, icon and default size but uses
 * the plain name "T20", while print width, paper types and label limits stay at the shared
 * defaults.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class T20Series : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            IconPath = "avares://norlenex.Print/Images/66.png";
            Name = "T20";
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.T20Series;
            ID = ((int)PrinterSeriesType.T20Series).ToString();//serie.id
        }
        
        public override List<string> GetPrinters()
        {
            return new List<string> { "T20", "TM90N", "TM95N" };
        }
    }
}
