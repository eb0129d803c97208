/*
 * Sets the PT-36EU series profile: no default margins, a 24 by 38 default label, labels 6 to 200
 * mm on each side and a print width of 32. All other values come from the shared defaults.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT36EUSeries : PrinterSeries
    {

        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            // The base defaults must run first, because anything assigned before this call would
            // be overwritten.
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            IconPath = "avares://norlenex.Print/Images/PT-36EU.png";
            Name = "PT-36EU*";
            DefaultWidth = 24;
            DefaultHeight = 38;
            MaxLabelHeight = 200;
            MinLabelHeight = 6;
            MaxLabelWidth = 200;
            MaxPrintWidth = 32;
            MinLabelWidth = 6;
            PrinterSeriesType = PrinterSeriesType.PT36EUSeries;
            ID = ((int)PrinterSeriesType.PT36EUSeries).ToString();//serie.id
        }

        public override List<string> GetPrinters()
        {
            return new List<string> { "PT-36EU" };
        }
    }
}
