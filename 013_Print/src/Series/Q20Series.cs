/*
 * Defines a series with margins of 10, a 50 print width, paper on the right, a 50 by 30 default
 * label and six model names. It keeps the shared label limits and the four paper types.
 */
using System.Collections.Generic;
namespace Print.Series
{
    public class Q20Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "Q20*";
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            // Narrows the base print width of 52 by 2.
            MaxPrintWidth = 50;
            IconPath = "pack://application:,,,/Print;component/Images/PT20.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.Q20Series;
            ID = ((int)CapitalTypeExternal.Q20Series).ToString();
        }

        public override List<string> GetPrinters()
        {
            // Built anew on every call, so callers own the returned list.
            var printers = new List<string>
                               {
                                                   "Q20",
                                                   "Q21",
                                                   "Q26",
                                                   "PT20",
                                                   "PT26",
                                                   "C51DC"
                                               };
            return printers;
        }
    }
}
