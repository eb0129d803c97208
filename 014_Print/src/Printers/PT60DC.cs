/*
 * Describes the PT-60DC model as an ESCPrinter that also enables RFID, with left margin 2, top and
 * right 0, a 48 mm width and the PT68 series.
 */
using RFID;
using System.Collections.Generic;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT60DC : ESCPrinter
    {
        public PT60DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            DefaultName = "PT-60DC";
            DefaultMarginLeft = 2;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            MaxPrintWidth = 48;
            IsRFIDEnabled = true;
            // A new list replaces whatever the base defaults held, so MifareNormal is its only
            // entry.
            RFIDTypes = new List<RFIDType>();
            RFIDTypes.Add(RFIDType.MifareNormal);
            SeriesType = PrinterSeriesType.PT68Series;
        }
    }
}
