/*
 * Defines a series with margins of 10, a 50 print width, paper on the right and a 50 by 30 default
 * label. Label limits, paper types, speed and density stay at the shared defaults, and GetPrinters
 * returns five model names.
 */
using System.Collections.Generic;
namespace Print.Series
{
    public class PT50Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-50*";
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            // 50 is narrower than the base print width of 52.
            MaxPrintWidth = 50;
            IconPath = "pack://application:,,,/Print;component/Images/PT50.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.PT50Series;
            ID = ((int)CapitalTypeExternal.PT50Series).ToString();
        }

        public override List<string> GetPrinters()
        {
            // Built anew on every call, so callers own the returned list.
            var printers = new List<string>
                               {
                                                   "50DC",
                                                   "51DC",
                                                   "52DC",
                                                   "55DC",
                                                   "56DC",
                                               };
            return printers;
        }
    }
}
