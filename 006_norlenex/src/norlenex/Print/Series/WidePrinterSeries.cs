/*
 * Sets the wide-format series profile: a print width of 320, labels 60 to 2000 mm wide and 10 to
 * 2000 mm high, a 100 by 60 default label and density levels from 0 to 15 with a default of 5.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    /// <summary>
    /// 宽幅机
    /// </summary>
    public class WidePrinterSeries : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "宽幅机系列";
            DefaultDensity = 5;
            // Starting at 0 gives GetSelectableDensity sixteen levels, one more than the base
            // range.
            MinDensity = 0;
            MaxDensity = 15;
            MaxPrintWidth = 320;
            MinLabelHeight = 10;
            MinLabelWidth = 60;
            MaxLabelHeight = 2000;
            MaxLabelWidth = 2000;
            DefaultWidth = 100;
            DefaultHeight = 60;
            IconPath = "avares://norlenex.Print/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true);
            // The new list leaves out Gap and keeps None, Black and Hole.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PaperTypes.Add(PaperGapType.Black);
            PaperTypes.Add(PaperGapType.Hole);
            PrinterSeriesType = PrinterSeriesType.WidePrinterSeries;
            ID = ((int)PrinterSeriesType.WidePrinterSeries).ToString();//serie.id
        }

        public override List<string> GetPrinters()
        {
            // T3210, TU900N, T3300 and KF3200 in this list match the printer classes that
            // DefaultUsbPrinterRecognizer registers by USB ID.
            return new List<string> { "T320Plus", "T320Pro", "T3210", "T3280", "TU900N", "T3300", "T6000AC", "KF3200"  };
        }
    }
}
