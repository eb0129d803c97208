/*
 * Describes the PT-68DC model as an RFIDPrinter in Custom print command mode, with RFID enabled
 * and AnticollisionRFID as its one RFID type, left margin 2, top and right 0, and the PT68 series.
 */
using RFID;
using System.Collections.Generic;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT68DC : RFIDPrinter
    {
        public PT68DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT-68DC";
            DefaultMarginLeft = 2;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            this.PrintCmdMode = PrintCmdMode.Custom;

            IsRFIDEnabled = true;
            RFIDTypes = new List<RFIDType>();
            RFIDTypes.Add(RFIDType.AnticollisionRFID);
            SeriesType = PrinterSeriesType.PT68Series;
        }
    }
}
