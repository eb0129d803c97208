/*
 * Defines a narrow series with margins of 10 and a 9 print width, with paper on the right. Labels
 * run from 5 to 99 wide and 5 to 12 high, with an 18 by 9 default, and the model list holds a
 * single name.
 */
using System.Collections.Generic;
namespace Print.Series
{
    /// <summary>
    /// 线号
    /// </summary>
    public class PT210Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            Name = "PT-210*";
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            MaxPrintWidth = 9;
            IconPath = "pack://application:,,,/Print;component/Images/PT210E.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 18;
            DefaultHeight = 9;
            MaxLabelWidth = 99;
            MaxLabelHeight = 12;
            MinLabelWidth = 5;
            MinLabelHeight = 5;
            PrinterSeriesType = PrinterSeriesType.PT210Series;
            ID = ((int)CapitalTypeExternal.PT210Series).ToString();
        }

        /// <summary>
        /// Returns a fresh list on each call, so callers may change it without affecting later
        /// calls.
        /// </summary>
        public override List<string> GetPrinters()
        {
            var printers = new List<string>
                               {
                                                   "PT-210E"
                                               };
            return printers;
        }
    }
}
