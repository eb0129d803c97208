/*
 * Describes a printer series backed by an installed driver: it starts from the base series
 * defaults, applies generic driver limits, and then narrows or widens them when the driver name
 * exactly matches one of a few known models. The constructor must assign Name before running the
 * defaults, because every model branch and the icon choice compare Name. Icons come from embedded
 * assets for the known models, then from the driver manager, then from a default asset. The series
 * lists its own driver name as its single printer.
 */
using Avalonia.Media.Imaging;
using norlenex.Print;
using norlenex.Print.Series;
using norlenex.Util;
using System.Collections.Generic;

namespace norlenex.Print
{
    public class PrinterDriverSeries : PrinterSeries
    {
        public PrinterDriverSeries(string driverName, bool isNorlenexPrinter = false)
        {
            Name = driverName;
            // Runs after Name is assigned; run earlier, every model check would see no name and
            // the series would keep the generic 10 to 999 label limits.
            InitializeDefaultProperty();
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            IconPath = GetIconPath();
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.DriverSeries;
            ID = 10.ToString();
            IsAnyAngleRotateEnabled = true;
            IsCombinationEnabled = true;
            IsElementFlipEnabled = true;
            IsRowSpaceEnabled = true;
            IsMirrorLabelEnabled = false;
            IsDocumentShapeEnabled = true;
            IsCableLabelEnabled = false;
            MinLabelWidth = 10;
            MinLabelHeight = 10;
            MaxLabelWidth = 999;
            MaxLabelHeight = 999;
            IsMarginEnabled = true;
            IsMultiRowAndColumnEnabled = true;
            IsNorlenexPrinter = false;
            // Name comparisons are exact and case-sensitive. A matching model tightens labels to 1
            // to 500 and sets OutPutAngle to 180, and DP808 and TR600C also raise DPI to 300.
            if (Name == "T-168" || Name == "T168")
            {
                IsNorlenexPrinter = true;
                MinLabelWidth = 1;
                MinLabelHeight = 1;
                MaxLabelWidth = 500;
                MaxLabelHeight = 500;
                OutPutAngle = 180;
            }

            if(Name == "DP808")
            {
                IsNorlenexPrinter = true;
                MinLabelWidth = 1;
                MinLabelHeight = 1;
                MaxLabelWidth = 500;
                MaxLabelHeight = 500;
                OutPutAngle = 180;
                DPI = 300;
            }

            if(Name == "TR600C")
            {
                IsNorlenexPrinter = true;
                MinLabelWidth = 1;
                MinLabelHeight = 1;
                MaxLabelWidth = 500;
                MaxLabelHeight = 500;
                OutPutAngle = 180;
                DPI = 300;
            }

            // This model instead allows labels from 60 wide by 10 high up to 2000 by 2000, with a
            // 320 print width, density 0 to 15 starting at 5, and three paper gap types in a fresh
            // list.
            if (Name == "T-3280" || Name == "T3280")
            {
                IsNorlenexPrinter = true;
                DefaultDensity = 5;
                MinDensity = 0;
                MaxDensity = 15;
                MaxPrintWidth = 320;
                MinLabelHeight = 10;
                MinLabelWidth = 60;
                MaxLabelHeight = 2000;
                MaxLabelWidth = 2000;
                DefaultWidth = 100;
                DefaultHeight = 60;
                IconPath = "avares://norlenex.Print/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true);
                PaperTypes = new List<PaperGapType>();
                PaperTypes.Add(PaperGapType.None);
                PaperTypes.Add(PaperGapType.Black);
                PaperTypes.Add(PaperGapType.Hole);
                OutPutAngle = 180;
            }
        }

        /// <summary>
        /// Returns empty here, so IconPath stays empty unless a subclass overrides this or the name
        /// matches the model branch that sets it.
        /// </summary>
        public virtual string GetIconPath()
        {
            return string.Empty;
        }

        /// <summary>
        /// Checks run in order: fixed assets for known names (TR600C by substring, so any name
        /// containing it also matches), then the driver manager's icon, then the default asset when
        /// that returns null.
        /// </summary>
        protected override Bitmap GetIconSource()
        {
            if (Name == "T-168")
            {
                return PrinterIconLoader.Load("avares://norlenex.Print/Images/T168.png");
            }
            else if (Name == "DP808")
            {
                return PrinterIconLoader.Load("avares://norlenex.Print/Images/DP808.png");
            }
            else if (Name.Contains("TR600C"))
            {
                return PrinterIconLoader.Load("avares://norlenex.Print/Images/TR600C.png");
            }
            if (Name == "T-3280" || Name == "T3280")
            {
                return PrinterIconLoader.Load("avares://norlenex.Print/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true));
            }
            var icon = PrinterDriverManager.GetPrinterIcon(Name);
            if (icon == null)
            {
                return PrinterIconLoader.Load("avares://norlenex.Print/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "DefaultPrinter.png", "App", true));
            }
            else
            {
                return icon;
            }
        }

        /// <summary>
        /// The series always reports exactly one printer, named after its driver.
        /// </summary>
        public override List<string> GetPrinters()
        {
            return new List<string>() { Name };
        }
    }
}
