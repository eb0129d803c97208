/*
 * Sets the defaults for the PT801 series: a default 50×30 label, its own icon, and Gap as the only
 * paper sensor type. Its default margins are not set, so they keep the int default of 0.
 */
using System.Collections.Generic;
using Print.Recognizers;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class PT801Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT801*";
            IconPath = "pack://application:,,,/Print;component/Images/PT801.png";
            DefaultWidth = 50;
            DefaultHeight = 30;
            // Replaces the base's four sensor types with Gap alone.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.Gap);

            PrinterSeriesType = PrinterSeriesType.PT801Series;
            ID = ((int)PrinterSeriesType).ToString();



        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "PT801",
            };
            return printers;
        }


    }

}
