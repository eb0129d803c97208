/*
 * Sets the PT-29EU series profile: no default margins, a 24 by 50 default label, labels 10 to 999
 * mm on each side and a print width of 25. Everything else keeps the shared defaults, including
 * all four paper gap types.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT29EUSeries : PrinterSeries
    {

        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            // The shared defaults run first, so the assignments below override them.
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            IconPath = "avares://norlenex.Print/Images/PT-29EU.png";
            Name = "PT-29EU*";
            DefaultWidth = 24;
            DefaultHeight = 50;
            MaxLabelHeight = 999;
            MinLabelHeight = 10;
            MaxLabelWidth = 999;
            MaxPrintWidth = 25;
            MinLabelWidth = 10;
            PrinterSeriesType = PrinterSeriesType.PT29EUSeries;
            ID = ((int)PrinterSeriesType.PT29EUSeries).ToString();//serie.id
        }

        public override List<string> GetPrinters()
        {
            return new List<string> { "PT-29EU" };
        }
    }
}
