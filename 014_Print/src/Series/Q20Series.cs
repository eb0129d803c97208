/*
 * Sets the defaults for the Q20 series: margins of 10, a print width cap of 50, right paper
 * position and a default 50×30 label. The series lists Q20, Q21, Q26, PT20 and PT26.
 */
using System.Collections.Generic;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class Q20Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "Q20*";
            DefaultMarginLeft = 10;//防止打印内容显示不完整
            DefaultMarginTop = 10;//防止打印内容显示不完整
            MaxPrintWidth = 50;
            IconPath = "pack://application:,,,/Print;component/Images/PT20.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 50;
            DefaultHeight = 30;

            PrinterSeriesType = PrinterSeriesType.Q20Series;
            // The ID is the enum's number as text, matching the other series.
            ID = ((int)PrinterSeriesType).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
               "Q20",
               "Q21",
               "Q26",
               "PT20",
               "PT26",
            };
            return printers;
        }
    }

}
