/*
 * Configures the network tube marking series: label heights from 5 to 12, widths from 6 to 300,
 * density from 1 to 7, a left paper position, content margins and filled text, plus limits for
 * line dashes, shape and table strokes and table size.
 */
using Norlenex.WebApi.Model;
using System.Collections.Generic;

namespace norlenex.Print.Series
{
    /// <summary>
    /// 网络线号机TF980S
    /// </summary>
    public class NetTubeMarkingSeries : PrinterSeries
    {
        /// <summary>
        /// Starts from the base defaults and then replaces them. Most values match
        /// TubeMarkingSeries, but the default width (40 against 20) and the default margin (10
        /// against 3) differ.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.IsCableLabelEnabled = false;
            this.IsElementFlipEnabled = true;
            this.PaperTypes = new List<PaperGapType>();
            this.PaperTypes.Add(PaperGapType.None);
            // Custom command mode, as in TubeMarkingSeries, not the ESC mode set by BarcodeSeries.
            this.PrintCmdMode = PrintCmdMode.Custom;
            this.DefaultWidth = 40;
            this.MaxPrintWidth = 300;
            this.MinPrintWidth = 6;

            this.MaxLabelWidth = 300;
            this.MinLabelWidth = 6;
            this.MaxLabelHeight = 12;
            this.MinLabelHeight = 5;
            this.MaxDensity = 7;
            this.MinDensity = 1;
            this.DefaultDensity = 4;
            this.IconPath = "avares://norlenex.Print/Images/P900.png";
            this.IsDragWidthEnable = true;
            this.Name = "网络线号机";
            this.PaperPosition = PrintPosition.Left;
            this.IsContentMarginEnabled = true;
            this.DefaultHeight = 7;
            this.MaxPageMargin = 10;
            this.MinPageMargin = 2;
            // The default margin of 10 sits at the top of the 2 to 10 page margin range set just
            // above.
            this.DefaultMargin = 10;
            this.IsAutoWidthEnabled = true;
            this.IsDocumentDirectionEnabled = false;
            this.IsMirrorLabelEnabled = false;
            this.PaperDirection = PaperDirection.Horizontal;
            this.DPI = 300;
            this.IsFillTextEnable = true;
            this.MaxLineSpacing = 5;
            this.MaxCharacterSpacing = 5;
            this.LineStrokeDashMinValue = 1;
            this.LineStrokeDashMaxValue = 30;
            this.LineStrokeDashDefaultValue = 1;
            this.LineStrokeDashMaxDigitsCount = 0;
            // Shape strokes start at their minimum thickness of 0.3 and may grow to 3; table
            // strokes share that minimum but stop at 2.
            this.ShapeStrokeThicknessMinValue = 0.3;
            this.ShapeStrokeThicknessMaxValue = 3;
            this.ShapeStrokeThicknessDefaultValue = 0.3;
            this.TableStrokeThicknessMinValue = 0.3;
            this.TableStrokeThicknessMaxValue = 2;
            this.TableRowCountMaxValue = 3;
            this.TableColumnCountMaxValue = 6;
        }
        /// <summary>
        /// Two model names, returned in a new list on each call.
        /// </summary>
        public override List<string> GetPrinters()
        {
            return new List<string>() { "TF980S", "P900" };

        }

    }
}
