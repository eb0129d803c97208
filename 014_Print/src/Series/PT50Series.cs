/*
 * Sets the defaults for the PT-50 series: margins of 10, a print width cap of 50, right paper
 * position and a default 50×30 label. It keeps the base label range of 10 to 999 and all four base
 * sensor types. The series lists five models, 50DC to 56DC.
 */
using System.Collections.Generic;
using Print.Recognizers;

namespace Print.Series
{
    /// <summary>
    /// PT50型号参数
    /// </summary>
    public class PT50Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-50*";
            DefaultMarginLeft = 10;//防止打印内容显示不完整
            DefaultMarginTop = 10;//防止打印内容显示不完整
            MaxPrintWidth = 50;
            IconPath = "pack://application:,,,/Print;component/Images/PT50.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 50;
            DefaultHeight = 30;

            PrinterSeriesType = PrinterSeriesType.PT50Series;
            // The ID is derived from the enum value assigned just above.
            ID = ((int)PrinterSeriesType).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "50DC",
                "51DC",
                "52DC",
                "55DC",
                "56DC",
            };
            return printers;
        }
    }

}
