/*
 * Defines a series with zero margins and a 25 print width. Labels run from 10 to 999 in each
 * direction, with a default of 24 wide and 50 high, and the model list holds a single name built
 * anew on each call.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace Print.Series
{
    public class PT29EUSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            IconPath = "pack://application:,,,/Print;component/Images/PT-29EU.png";
            Name = "PT-29EU*";
            DefaultWidth = 24;
            DefaultHeight = 50;
            // The 999 maximum and the minimums of 10 repeat the base values.
            MaxLabelHeight = 999;
            MinLabelHeight = 10;
            MaxLabelWidth = 999;
            MaxPrintWidth = 25;
            MinLabelWidth = 10;
            PrinterSeriesType = PrinterSeriesType.PT29EUSeries;
            ID = ((int)CapitalTypeExternal.PT29EUSeries).ToString();
        }

        public override List<string> GetPrinters()
        {
            List<string> printers = new List<string>
                               {
                                                   "PT-29EU"
                                               };
            return printers;
        }
    }
}
