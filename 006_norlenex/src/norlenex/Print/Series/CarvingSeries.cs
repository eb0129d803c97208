/*
 * Configures the engraving series. It turns on carving, multi-colour, rotation at any angle, auto
 * height and auto cut, turns off several label options, and sets density, margin and size limits
 * at 300 DPI, then names its single model.
 */
using Norlenex.WebApi.Model;
using System.Collections.Generic;

namespace norlenex.Print.Series
{
    /// <summary>
    /// 雕刻机
    /// </summary>
    public class CarvingSeries : PrinterSeries
    {
        /// <summary>
        /// Base defaults are set first; each assignment below then overrides one of them.
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.Name = "雕刻机系列";
            this.IsCarvingEnabled = true;
            this.IsMutilColrEnabled = true;
            this.IsAnyAngleRotateEnabled = true;
            this.IsAutoWidthEnabled = false;
            this.IsAutoHeightEnabled = true;
            this.IsDocumentDirectionEnabled = true;
            this.IsAutoCutEnabled = true;
            this.IsContentMarginEnabled = false;
            this.IsMirrorLabelEnabled = false;
            this.IsDocumentShapeEnabled = false;
            this.IsCableLabelEnabled = false;
            this.IsCombinationEnabled = true;
            this.IsRowSpaceEnabled = true;
            this.IsElementFlipEnabled=true;
            this.DefaultDensity = 5;
            this.MinDensity = 0;
            this.MaxDensity = 18;
            this.MinPageMargin = 0;
            this.MaxPageMargin = 100;
            this.MaxPrintWidth = 220;
            // The minimum label width, the maximum print width and the default width are all 220,
            // so a new label starts at its smallest allowed width; widths can rise to 260.
            this.MinLabelWidth = 220;
            this.MinLabelHeight = 60;
            this.MaxLabelWidth = 260;
            this.MaxLabelHeight = 1000;
            this.DefaultHeight = 100;
            this.DefaultWidth = 220;
            // The interpolation only joins the folder and file literals into one resource path.
            this.IconPath = $"{"avares://norlenex.Print/Images/"}{"T3200.png"}";
            this.PaperTypes = new List<PaperGapType>();
            // Only PaperGapType.None is offered.
            this.PaperTypes.Add(PaperGapType.None);
            this.PrinterSeriesType = PrinterSeriesType.CarvingSeries;
            this.ID = ((int)PrinterSeriesType.CarvingSeries).ToString();
            this.DPI = 300;
             
           
        }
        /// <summary>
        /// Returns one model name in a new list.
        /// </summary>
        public override List<string> GetPrinters()
        {
            return new List<string>() { "Pt-CavingXXX" };
        }

        



    }
}
