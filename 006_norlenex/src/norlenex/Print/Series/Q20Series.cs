/*
 * Sets the Q20 series profile: a print width of 50, right paper position, default margins of 10, a
 * 50 by 30 default label and the PT20.png icon. Label limits are left at the shared defaults.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class Q20Series : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "Q20*";
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            MaxPrintWidth = 50;
            IconPath = "avares://norlenex.Print/Images/PT20.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.Q20Series;
            ID = ((int)PrinterSeriesType.Q20Series).ToString();//serie.id
        }

        public override List<string> GetPrinters()
        {
            // These are the model names reported for this series, and they include PT-prefixed
            // names.
            return new List<string> { "Q20", "Q21", "Q26", "PT20", "PT26", "Q28", "C51DC" };
        }
    }
}
