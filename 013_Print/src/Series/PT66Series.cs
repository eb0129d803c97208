/*
 * Defines a series with zero margins and a 50 by 30 default label, keeping the shared print width
 * of 52 because it does not override it. GetPrinters returns ten model names, one of which is the
 * default name of the printer class that assigns this series type.
 */
using System.Collections.Generic;
namespace Print.Series
{
    public class PT66Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            // The same icon path appears in two other series here and in that printer class.
            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            Name = "PT-66*";
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.PT66Series;
            ID = ((int)CapitalTypeExternal.PT66Series).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>
                               {
                                                   "63DC",
                                                   "C-60DC",
                                                   "64DC",
                                                   "65DC",
                                                   "66DC",
                                                   "67DC",
                                                   "69DC",
                                                   "NORLENEX-HD61-H",
                                                   "C-69DC",
                                                   "CM-50"
                                               };
            return printers;
        }
    }
}
