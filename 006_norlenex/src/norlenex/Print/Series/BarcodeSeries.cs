/*
 * Defines the barcode printer series by overriding the base initializer with its own size limits,
 * margins and paper options, and lists the model names that belong to it.
 */
using Norlenex.WebApi.Model;
using System.Collections.Generic;

namespace norlenex.Print.Series
{
    public class BarcodeSeries : PrinterSeries
    {
        /// <summary>
        /// Runs the base initializer first, so each value set after it replaces a base default and
        /// is not overwritten by it.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.IsAnyAngleRotateEnabled = true;
            this.DefaultMarginLeft = 0;
            this.DefaultMarginTop = 20;

            // A fresh list is built, so this series offers exactly these three paper gap types
            // whatever list the base set.
            this.PaperTypes = new List<PaperGapType>();
            this.PaperTypes.Add(PaperGapType.None);
            this.PaperTypes.Add(PaperGapType.Gap);
            this.PaperTypes.Add(PaperGapType.Black);
            this.PrintCmdMode = PrintCmdMode.ESC;
            this.DefaultWidth = 50;
            this.DefaultHeight = 30;
            this.MaxPrintWidth = 104;
            this.MinPrintWidth = 20;
            this.MaxLabelWidth = 104;
            this.MinLabelWidth = 20;
            this.MaxLabelHeight = 1700;
            this.MinLabelHeight = 10;
            this.IconPath = "avares://norlenex.Print/Images/TR600C.png";
            this.IsDragWidthEnable = true;
            this.Name = "条码机系列";
            this.PaperDirection = PaperDirection.Horizontal;
            this.PrinterSeriesType = PrinterSeriesType.BarcodeSeries;
            // The ID is the enum's numeric value written as decimal text, the same form
            // DefTubePrinterInfoFactory uses for its series field.
            this.ID = ((int)PrinterSeriesType.BarcodeSeries).ToString();


        }
        /// <summary>
        /// Builds a new list of five model names on each call.
        /// </summary>
        public override List<string> GetPrinters()
        {
            return new List<string>() { "TR600C" ,"TS600C","TR600N", "TR602C","TR602N" };
        }
        
    }
}
