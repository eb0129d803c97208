/*
 * Defines a zero-margin series with a 50 by 30 default label and two model names. Unlike the other
 * series, it turns RFID on and allows one RFID type.
 */
using System.Collections.Generic;
using RFID;
namespace Print.Series
{
    public class PT68Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-68*";
            DefaultMarginLeft = 0;
            DefaultMarginTop = 0;
            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            DefaultWidth = 50;
            DefaultHeight = 30;
            // This setter is public, so callers can still switch RFID off for this series later.
            IsRFIDEnabled = true;
            // A new list replaces the empty base list, so this series allows exactly one RFID
            // type.
            RFIDTypes = new List<RFIDType>();
            RFIDTypes.Add(RFIDType.R6B);
            PrinterSeriesType = PrinterSeriesType.PT68Series;
            ID = ((int)CapitalTypeExternal.PT68Series).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>
                               {
                                                   "60DC",
                                                   "68DC"
                                               };
            return printers;
        }
    }
}
