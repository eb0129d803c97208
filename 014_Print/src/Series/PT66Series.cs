/*
 * Sets the defaults for the PT-66 series: zero default margins, a default 50×30 label and its own
 * icon. It keeps the base print width cap of 52, left paper position and sensor types. The series
 * lists seven model names.
 */
using System.Collections.Generic;
using Print.Recognizers;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class PT66Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;//防止打印内容显示不完整
            DefaultMarginTop = 0;//防止打印内容显示不完整
            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            Name = "PT-66*";
            DefaultWidth = 50;
            DefaultHeight = 30;
            PrinterSeriesType = PrinterSeriesType.PT66Series;
            // The ID follows the enum value, as in the other series.
            ID = ((int)PrinterSeriesType).ToString();

        }
        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "63DC",
                "64DC",
                "65DC",
                "66DC",
                "67DC",
                "69DC",
                "NORLENEX-HD61-H",
            };
            return printers;
        }
    }
}
