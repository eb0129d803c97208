/*
 * Configures the tube marking series with the same kind of limits as NetTubeMarkingSeries: width 6
 * to 300, label height 5 to 12 and density 1 to 7 at 300 DPI. It also lists four models.
 */
using Norlenex.WebApi.Model;
using System.Collections.Generic;

namespace norlenex.Print.Series
{
    public class TubeMarkingSeries : PrinterSeries
    {
        /// <summary>
        /// Base defaults are applied first and then overridden one by one.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.IsCableLabelEnabled = false;
            this.IsElementFlipEnabled = true;
            this.PaperTypes = new List<PaperGapType>();
            this.PaperTypes.Add(PaperGapType.None);
            this.PrintCmdMode = PrintCmdMode.Custom;
            // A new label starts 20 wide and 7 high, inside the 6 to 300 width range and the 5 to
            // 12 height range.
            this.DefaultWidth = 20;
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
            this.Name = "线号机";
            this.PaperPosition = PrintPosition.Left;
            this.IsContentMarginEnabled = true;
            this.DefaultHeight = 7;
            this.MaxPageMargin = 10;
            this.MinPageMargin = 2;
            // The default margin of 3 lies inside the 2 to 10 page margin range.
            this.DefaultMargin = 3;
            this.IsAutoWidthEnabled = true;
            this.IsDocumentDirectionEnabled = false;
            this.IsMirrorLabelEnabled = false;
            this.PaperDirection = PaperDirection.Horizontal;
            this.PrinterSeriesType = PrinterSeriesType.TubeMarkingSeries;
            // The ID is the numeric enum value as decimal text. DefTubePrinterInfoFactory writes
            // the same form into the series field of its P800, P900 and TF980S_Usb records.
            this.ID = ((int)PrinterSeriesType.TubeMarkingSeries).ToString();
            this.DPI = 300;
            this.IsFillTextEnable = true;
            this.MaxLineSpacing = 5;
            this.MaxCharacterSpacing = 5;
            this.LineStrokeDashMinValue = 1;
            this.LineStrokeDashMaxValue = 30;
            this.LineStrokeDashDefaultValue = 1;
            this.LineStrokeDashMaxDigitsCount = 0;
            this.ShapeStrokeThicknessMinValue = 0.3;
            this.ShapeStrokeThicknessMaxValue = 3;
            this.ShapeStrokeThicknessDefaultValue = 0.3;
            this.TableStrokeThicknessMinValue = 0.3;
            this.TableStrokeThicknessMaxValue = 2;
            this.TableRowCountMaxValue = 3;
            this.TableColumnCountMaxValue = 6;
        }
        /// <summary>
        /// Four model names, in a new list on each call.
        /// </summary>
        public override List<string> GetPrinters()
        {
            return new List<string>() { "P800", "P900","P995CH","X10" };

        }




    }
}
