/*
 * Configures a wide-format model that shares the T32Series name and the T3200 icon. It accepts
 * labels from 10 to 2000 and otherwise uses the base class's printing and status logic.
 */
using norlenex.Print.Series;
using norlenex.Util;

namespace norlenex.Print.Printers {
    public class T3210 : WidePrinter {
        public T3210(string vid, string pid) : base(vid, pid) {
        }

        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();
            DefaultName = "T32Series";
            MaxPrintWidth = 256;
            PrintPosition = PrintPosition.Center;

            MinLabelHeight = 10;
            MinLabelWidth = 10;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultMarginRight = -1;
            IconPath = "avares://norlenex.Print/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true);
            SeriesType = PrinterSeriesType.WidePrinterSeries;
        }

        public override string DisplayName {
            get {
                // Only a USB connection adds the suffix, giving T32Series(usb).
                if (PrintMode == PrintMode.Usb) {
                    return DefaultName + "(usb)";
                }
                return DefaultName;
            }
        }
    }
}
