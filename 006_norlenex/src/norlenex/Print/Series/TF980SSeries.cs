/*
 * Sets the TF980S profile, which differs most from the shared defaults: 300 dpi, the Custom
 * command mode, paper gap type None only, labels 15 to 999 mm wide and 5 to 12 mm high, density 1
 * to 9 and page margins from 2 to 18. The series is one of the three that
 * IsTubeMarkingOrTF980SSeriesOrWidePrinterSeries accepts.
 */
using SixLabors.ImageSharp.PixelFormats;
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class TF980SSeries : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            //未支持
            IsCableLabelEnabled = false;
            IsElementFlipEnabled = true;

            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);

            PrintCmdMode = PrintCmdMode.Custom;
            DefaultWidth = 40;
            // Print width and label width both reach 999 with a minimum of 15, while label height
            // is capped at 12.
            MaxPrintWidth = 999;
            MinPrintWidth = 15;
            MaxLabelWidth = 999;
            MinLabelWidth = 15;
            MaxLabelHeight = 12;
            MinLabelHeight = 5;
            MaxDensity = 9;
            MinDensity = 1;
            // Density levels become 1 to 9, so GetSelectableDensity returns nine entries, and the
            // default is 4.
            DefaultDensity = 4;
            IconPath = "avares://norlenex.Print/Images/TF980S.png";
            IsDragWidthEnable = true;
            Name = "TF980S";
            PaperPosition = PrintPosition.Left;
            IsContentMarginEnabled = true;
            DefaultHeight = 12;
            MaxPageMargin = 18;
            MinPageMargin = 2;
            DefaultMargin = 2;
            IsAutoWidthEnabled = true;
            IsDocumentDirectionEnabled = false;
            IsMirrorLabelEnabled = false;
            PaperDirection = PaperDirection.Horizontal;
            PrinterSeriesType = PrinterSeriesType.TF980SSeries;
            ID = ((int)PrinterSeriesType.TF980SSeries).ToString();//serie.id
            DPI = 300;

            IsFillTextEnable = true;
            // All spacing, stroke and table limits are lowered from the base values. For example,
            // tables allow at most 3 rows and 6 columns instead of 20 each.
            MaxLineSpacing = 5;
            MaxCharacterSpacing = 5;
            LineStrokeDashMinValue = 1;
            LineStrokeDashMaxValue = 30;
            LineStrokeDashDefaultValue = 1.0;
            LineStrokeDashMaxDigitsCount = 0;
            ShapeStrokeThicknessMinValue = 0.3;
            ShapeStrokeThicknessMaxValue = 3;
            ShapeStrokeThicknessDefaultValue = 0.3;
            TableStrokeThicknessMinValue = 0.3;
            TableStrokeThicknessMaxValue = 2;
            TableRowCountMaxValue = 3;
            TableColumnCountMaxValue = 6;
        }

        public override List<string> GetPrinters()
        {
            return new List<string> { "TF980S" };
        }
    }
}
