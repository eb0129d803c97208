/*
 * Configures a series that prints narrow strips fed horizontally. It uses a Custom command mode
 * instead of ESC, 300 DPI, gapless paper only, and labels 6 to 300 wide and 5 to 12 high. Content
 * margins run from 2 to 10 with 3 by default, and auto width and width dragging are on. Line
 * spacing, dashes, stroke thickness and tables get much smaller limits than the shared defaults.
 */
using System.Collections.Generic;

namespace Print.Series
{
    public class TubeMarkingSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsCableLabelEnabled = false;
            IsElementFlipEnabled = true;
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PrintCmdMode = PrintCmdMode.Custom;
            DefaultWidth = 20;
            MaxPrintWidth = 300;
            MinPrintWidth = 6;
            MaxLabelWidth = 300;
            MinLabelWidth = 6;
            MaxLabelHeight = 12;
            MinLabelHeight = 5;
            // Density 1 to 7 gives GetSelectableDensity seven values, with 4 as the default.
            MaxDensity = 7;
            MinDensity = 1;
            DefaultDensity = 4;
            IconPath = "pack://application:,,,/Print;component/Images/P900.png";
            IsDragWidthEnable = true;
            Name = "线号机";
            PaperPosition = PrintPosition.Left;
            IsContentMarginEnabled = true;
            // The default height of 7 lies inside the 5 to 12 range, and the default width of 20
            // lies inside 6 to 300.
            DefaultHeight = 7;
            MaxPageMargin = 10;
            MinPageMargin = 2;
            DefaultMargin = 3;
            IsAutoWidthEnabled = true;
            IsDocumentDirectionEnabled = false;
            IsMirrorLabelEnabled = false;
            PaperDirection = PaperDirection.Horizontal;
            PrinterSeriesType = PrinterSeriesType.TubeMarkingSeries;
            ID = ((int)CapitalTypeExternal.TubeMarkingSeries).ToString();
            DPI = 300;
            IsFillTextEnable = true;
            MaxLineSpacing = 5;
            MaxCharacterSpacing = 5;
            LineStrokeDashMinValue = 1;
            LineStrokeDashMaxValue = 30;
            LineStrokeDashDefaultValue = 1;
            LineStrokeDashMaxDigitsCount = 0;
            ShapeStrokeThicknessMinValue = 0.3;
            ShapeStrokeThicknessMaxValue = 3;
            ShapeStrokeThicknessDefaultValue = 0.3;
            TableStrokeThicknessMinValue = 0.3;
            TableStrokeThicknessMaxValue = 2;
            // A table is limited to 3 rows by 6 columns, against 20 by 20 in the shared defaults.
            TableRowCountMaxValue = 3;
            TableColumnCountMaxValue = 6;
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>
                               {
                                   "P800",
                                   "P900"
                               };
            return printers;
        }
    }
}
