/*
 * Defines a series with zero margins and a 32 print width. Labels run from 6 to 200 in each
 * direction, with a 24 by 38 default, and the model list holds one name.
 */
using System.Collections.Generic;
namespace Print.Series
{
    /// <summary>
    /// 线号机/卡头
    /// </summary>
    public class PT36EUSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            IconPath = "pack://application:,,,/Print;component/Images/PT-36EU.png";
            Name = "PT-36EU*";
            DefaultWidth = 24;
            DefaultHeight = 38;
            MaxLabelHeight = 200;
            // The minimum of 6 lowers the base value of 10 for both height and width.
            MinLabelHeight = 6;
            MaxLabelWidth = 200;
            MaxPrintWidth = 32;
            MinLabelWidth = 6;
            PrinterSeriesType = PrinterSeriesType.PT36EUSeries;
            ID = ((int)CapitalTypeExternal.PT36EUSeries).ToString();
        }

        public override List<string> GetPrinters()
        {
            // A new list is returned on every call.
            List<string> printers = new List<string>
                               {
                                                   "PT-36EU"
                                               };
            return printers;
        }
    }
}
