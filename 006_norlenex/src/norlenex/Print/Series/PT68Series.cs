/*
 * Sets the PT-68 series profile. It matches PT66Series in margins, icon and default size, but it
 * turns RFID on. The RFIDTypes list it inherits from the base is still empty.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT68Series : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-68*";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            IconPath = "avares://norlenex.Print/Images/66.png";
            DefaultWidth = 50;
            DefaultHeight = 30;
            IsRFIDEnabled = true;
            PrinterSeriesType = PrinterSeriesType.PT68Series;
            ID = ((int)PrinterSeriesType.PT68Series).ToString();//serie.id
        }
        
        public override List<string> GetPrinters()
        {
            return new List<string> { "60DC", "68DC" };
        }
    }
}
