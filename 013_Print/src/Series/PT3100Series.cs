/*
 * Defines a series whose paper sits centered and feeds horizontally, with content margins from 2
 * to 40. Auto width, document direction and width dragging are on, and height dragging is off. It
 * has a 50 print width and labels from 6 to 999 wide, with a 100 by 12 default.
 */
using System.Collections.Generic;
namespace Print.Series
{
    /// <summary>
    /// 线号
    /// </summary>
    public class PT3100Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-3100*";
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            MaxPrintWidth = 50;
            IconPath = "pack://application:,,,/Print;component/Images/PT3100P.png";
            PaperPosition = PrintPosition.Center;
            IsContentMarginEnabled = true;
            DefaultWidth = 100;
            DefaultHeight = 12;
            MinLabelWidth = 6;
            MaxLabelWidth = 999;
            MinPageMargin = 2;
            MaxPageMargin = 40;
            IsAutoWidthEnabled = true;
            IsDocumentDirectionEnabled = true;
            PaperDirection = PaperDirection.Horizontal;
            // A new list is built rather than cleared, so the base four-entry list is replaced and
            // only the gapless type remains.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PrinterSeriesType = PrinterSeriesType.PT3100Series;
            ID = ((int)CapitalTypeExternal.PT3100Series).ToString();
            IsDragWidthEnable = true;
            IsDragHeightEnable = false;
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>
                               {
                                                   "PT-3100P",
                                                   "PT-210E"
                                               };
            return printers;
        }
    }
}
