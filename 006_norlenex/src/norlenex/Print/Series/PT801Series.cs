/*
 * Sets the PT801 series profile: a 50 by 30 default label and gap paper only. Its default margins
 * are never assigned, so they stay 0, and print width and label limits come from the shared
 * defaults.
 */
using norlenex.Util;
using System.Collections.Generic;


namespace norlenex.Print.Series
{
    public class PT801Series : PrinterSeries
    {

        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT801*";
            IconPath = "avares://norlenex.Print/Images/PT801.png";
            DefaultWidth = 50;
            DefaultHeight = 30;

            // A new list is created, so the base's four gap types are dropped rather than appended
            // to.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.Gap);

            PrinterSeriesType = PrinterSeriesType.PT801Series;
            ID = ((int)PrinterSeriesType.PT801Series).ToString();//serie.id
        }

        public override List<string> GetPrinters()
        {
            return new List<string> { "PT801" };
        }
    }
}
