/*
 * Describes a carving series. Starting from the shared defaults, it turns on carving, multi-color,
 * auto height, auto cut and element flip, and turns off content margins, mirroring, shapes and
 * cable labels. It also sets wider label limits, 300 DPI and gapless paper only, and its model
 * list is empty.
 */
using System.Collections.Generic;

namespace Print.Series
{
    public class CarvingSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            Name = "雕刻机系列";
            IsCarvingEnabled = true;
            IsMutilColrEnabled = true;
            IsAnyAngleRotateEnabled = true;
            IsAutoWidthEnabled = false;
            IsAutoHeightEnabled = true;
            IsDocumentDirectionEnabled = true;
            IsAutoCutEnabled = true;
            IsContentMarginEnabled = false;
            IsMirrorLabelEnabled = false;
            IsDocumentShapeEnabled = false;
            IsCableLabelEnabled = false;
            IsCombinationEnabled = true;
            IsRowSpaceEnabled = true;
            IsElementFlipEnabled = true;
            DefaultDensity = 5;
            // With the range 0 to 18, GetSelectableDensity offers 19 values instead of the base 1
            // to 15.
            MinDensity = 0;
            MaxDensity = 18;
            MinPageMargin = 0;
            MaxPageMargin = 100;
            MaxPrintWidth = 220;
            // The minimum label width equals the print width and the default width, so label width
            // can only run from 220 to 260.
            MinLabelWidth = 220;
            MinLabelHeight = 60;
            MaxLabelWidth = 260;
            MaxLabelHeight = 1000;
            DefaultHeight = 100;
            DefaultWidth = 220;
            IconPath = "pack://application:,,,/Print;component/" + Common.Apps.AppResHelper.CombinePathWithAttachAppCode(@"Images/", @"T3200.png", "App", true);
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PrinterSeriesType = PrinterSeriesType.CarvingSeries;
            ID = ((int)CapitalTypeExternal.CarvingSeries).ToString();
            DPI = 300;
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>();
            return printers;
        }
    }
}
