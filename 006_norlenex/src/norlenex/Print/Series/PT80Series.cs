/*
 * Sets the PT-80 series profile: a print width of 72, right paper position, default margins of 10
 * and a 50 by 30 default label. Label limits stay at the shared range of 10 to 999 mm.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT80Series : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-80*";
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            MaxPrintWidth = 72;
            PaperPosition = PrintPosition.Right;
            IconPath = "avares://norlenex.Print/Images/80.png";
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.PT80Series;
            ID = ((int)PrinterSeriesType.PT80Series).ToString();//serie.id
        }

        public override List<string> GetPrinters()
        {
            // These are the model names reported for this series; the base version returns an
            // empty list.
            return new List<string> { "80DC", "82DC", "112DC", "KR80", "PT30", "PT86" };
        }
    }
}
