/*
 * Sets the PT-210 series profile on top of the shared defaults: labels 5 to 99 mm wide and 5 to 12
 * mm high, a print width of 9, an 18 by 9 default label, right paper position and 10 for both
 * default margins.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT210Series : PrinterSeries
    {
        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.Name = "PT-210*";
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 10;
            DefaultMarginTop = 10;
            MaxPrintWidth = 9;
            IconPath = "avares://norlenex.Print/Images/PT210E.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 18;
            DefaultHeight = 9;
            MaxLabelWidth = 99;
            MaxLabelHeight = 12;
            MinLabelWidth = 5;
            MinLabelHeight = 5;
            PrinterSeriesType = PrinterSeriesType.PT210Series;
            // The series ID is the enum value's number written as text.
            ID = ((int)PrinterSeriesType.PT210Series).ToString();//serie.id
        }

        public override List<string> GetPrinters()
        {
            return new List<string> { "PT-210E" };
        }
    }
}
