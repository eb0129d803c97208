/*
 * Sets the defaults for the PT-210 series on top of the base values: a print width cap of 9, right
 * paper position, margins of 10, and a default 18×9 label. Label widths may run from 5 to 99 and
 * heights from 5 to 9. The series lists one model, PT-210E.
 */
using System.Collections.Generic;
using Print.Recognizers;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class PT210Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            // The base runs first, so every assignment below overrides its defaults.
            base.InitializeDefaultProperty();
            Name = "PT-210*";
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 10;//防止打印内容显示不完整
            DefaultMarginTop = 10;//防止打印内容显示不完整
            MaxPrintWidth = 9;
            IconPath = "pack://application:,,,/Print;component/Images/PT50.png";
            PaperPosition = PrintPosition.Right;
            DefaultWidth = 18;
            DefaultHeight = 9;
            MaxLabelWidth = 99;
            MaxLabelHeight = 9;
            MinLabelWidth = 5;
            MinLabelHeight = 5;

            PrinterSeriesType = PrinterSeriesType.PT210Series;
            // The ID is the series enum's numeric value as text.
            ID = ((int)PrinterSeriesType).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "PT-210E",
            };
            return printers;
        }


    }
}
