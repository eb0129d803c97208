/*
 * Defines a wide series with a 320 print width and labels from 60 to 2000 wide and 10 to 2000
 * high, with a 100 by 60 default. Density runs from 0 to 18 with 5 by default, three paper types
 * are offered without gap, and the model list holds eight names.
 */
using System.Collections.Generic;
using Common.Apps;

namespace Print.Series
{
    /// <summary>
    /// 宽幅机系列
    /// </summary>
    public class WidePrinterSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "宽幅机系列";
            DefaultDensity = 5;
            // The 0 to 18 range gives GetSelectableDensity 19 choices, as in the carving series.
            MinDensity = 0;
            MaxDensity = 18;
            MaxPrintWidth = 320;
            MinLabelHeight = 10;
            MinLabelWidth = 60;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultWidth = 100;
            DefaultHeight = 60;
            IconPath = "pack://application:,,,/Print;component/" + AppResHelper.CombinePathWithAttachAppCode(@"Images/", @"T3200.png", "App", true);
            // The new list drops only the gap type from the base four, keeping None, Black and
            // Hole.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PaperTypes.Add(PaperGapType.Black);
            PaperTypes.Add(PaperGapType.Hole);
            PrinterSeriesType = PrinterSeriesType.WidePrinterSeries;
            ID = ((int)CapitalTypeExternal.WidePrinterSeries).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>
                               {
                                   "T320Plus",
                                   "T320Pro",
                                   "T3210",
                                   "T3280",
                                   "TU900N",
                                   "T3300",
                                   "T6000AC",
                                   "KF3200"
                               };
            return printers;
        }
    }
}
