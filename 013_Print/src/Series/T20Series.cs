/*
 * Defines a series with zero margins, a 50 by 30 default label and three model names. Print width,
 * label limits and paper types stay at the shared defaults.
 */
using System.Collections.Generic;

namespace Print.Series
{
    /// <summary>
    /// 线号机/卡头
    /// </summary>
    public class T20Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            // Zero matches the value the base leaves unset, so these two lines only make the
            // margins explicit.
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            Name = "T20";
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.T20Series;
            ID = ((int)CapitalTypeExternal.T20Series).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>
                               {
                                   "T20",
                                   "TM90N",
                                   "TM95N"
                               };
            return printers;
        }
    }
}
