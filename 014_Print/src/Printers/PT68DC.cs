using RFID;
using System.Collections.Generic;
using Print.Printers.Categorys;
using Print.Series;

namespace Print.Printers
{
    public class PT68DC : RFIDPrinter
    {
        public PT68DC(string vPath) : base(vPath)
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
            // Custom command mode and the anticollision card type set this apart from PT-60DC,
            // which shares PT68Series but keeps the ESC base.
            this.PrintCmdMode = PrintCmdMode.Custom;

            IsRFIDEnabled = true;
            RFIDTypes = new List<RFIDType>();
            RFIDTypes.Add(RFID.RFIDType.AnticollisionRFID);
            SeriesType = PrinterSeriesType.PT68Series;
        }
    }
}
