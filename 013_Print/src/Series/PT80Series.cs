/*
 * Defines a series with margins of 10, paper on the right, a 72 print width, a 50 by 30 default
 * label and five model names. All other limits come from the shared defaults.
 */
using System.Collections.Generic;
namespace Print.Series
{
    public class PT80Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-80*";
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            // 72 exceeds the base print width of 52.
            MaxPrintWidth = 72;
            PaperPosition = PrintPosition.Right;
            IconPath = "pack://application:,,,/Print;component/Images/80.png";
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.PT80Series;
            ID = ((int)CapitalTypeExternal.PT80Series).ToString();
        }

        public override List<string> GetPrinters()
        {
            // A fresh list is created per call, and paper types stay the base list of four.
            var printers = new List<string>
                               {
                                                   "80DC",
                                                   "82DC",
                                                   "112DC",
                                                   "KR80",
                                                   "PT30"
                                               };
            return printers;
        }
    }
}
