/*
 * Sets the PT-66 series profile: zero default margins, the 66.png icon and a 50 by 30 default
 * label. Print width, paper position and label limits are unchanged from the shared defaults, so
 * the print width stays 52 with left paper position.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT66Series : PrinterSeries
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
            Name = "PT-66*";
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.PT66Series;
            ID = ((int)PrinterSeriesType.PT66Series).ToString();//serie.id
        }

        public override List<string> GetPrinters()
        {
            return new List<string> { "63DC", "C-60DC", "64DC", "65DC", "66DC", "67DC", "69DC", "NORLENEX-HD61-H", "C-69DC", "CM-50" };
        }
    }
}
