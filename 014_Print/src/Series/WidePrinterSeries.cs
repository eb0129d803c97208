/*
 * Configures the wide-format series. It raises the print width cap to 320 and the label sizes to
 * 60–2000 wide and 10–2000 high. Density runs from 0 to 18 with a default of 5. Gap is dropped
 * from the sensor types. The series lists six T-series models.
 */
using System.Collections.Generic;
using Common.Apps;
using Print.Recognizers;

namespace Print.Series
{
    public class WidePrinterSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "宽幅机系列";
            DefaultDensity = 5;
            MinDensity = 0;
            // With MinDensity 0, GetSelectableDensity returns 19 values, from 0 to 18.
            MaxDensity = 18;
            MaxPrintWidth = 320;
            MinLabelHeight = 10;
            MinLabelWidth = 60;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultWidth = 100;
            DefaultHeight = 60;
            IconPath = string.Format("{0}{1}", appResStr, AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png"));
            // Rebuilt without Gap, leaving None, Black and Hole.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PaperTypes.Add(PaperGapType.Black);
            PaperTypes.Add(PaperGapType.Hole);

            PrinterSeriesType = PrinterSeriesType.WidePrinterSeries;
            ID = ((int)PrinterSeriesType).ToString();

        }

        /// <summary>
        /// Repeated here because the base class's constant of the same name is private.
        /// </summary>
        const string appResStr = "pack://application:,,,/Print;component/";

        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "T320Plus",
                "T320Pro",
                "T3210",
                "T3280",
                "T3300",
                "T6000AC",
            };
            return printers;
        }

    }
}
