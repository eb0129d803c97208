/*
 * Sets the defaults for the PT-80 series: margins of 10, a print width cap of 72, right paper
 * position and a default 50×30 label. The series lists the models 80DC, 82DC, 112DC, KR80 and
 * PT30.
 */
using System.Collections.Generic;
using Print.Recognizers;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class PT80Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-80*";
            DefaultMarginLeft = 10;//防止打印内容显示不完整
            DefaultMarginTop = 10;//防止打印内容显示不完整
            MaxPrintWidth = 72;
            PaperPosition = PrintPosition.Right;
            IconPath = "pack://application:,,,/Print;component/Images/80.png";
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.PT80Series;
            // The ID is the enum's number as text.
            ID = ((int)PrinterSeriesType).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "80DC",
                "82DC",
                "112DC",

                "KR80",

                "PT30"
            };
            return printers;
        }
    }
}
