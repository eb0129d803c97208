/*
 * Sets the defaults for the PT-29EU series on top of the base values: zero default margins, a
 * default 24×50 label, label sizes from 10 to 999 in each direction, and a print width cap of 25.
 * The series lists one model, PT-29EU.
 */
using System.Collections.Generic;
using Print.Recognizers;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class PT29EUSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;//防止打印内容显示不完整
            DefaultMarginTop = 0;//防止打印内容显示不完整
            IconPath = "pack://application:,,,/Print;component/Images/PT-29EU.png";
            Name = "PT-29EU*";
            DefaultWidth = 24;
            DefaultHeight = 50;

            MaxLabelHeight = 999;
            MinLabelHeight = 10;
            MaxLabelWidth = 999;
            MaxPrintWidth = 25;
            MinLabelWidth = 10;
            PrinterSeriesType = PrinterSeriesType.PT29EUSeries;
            // Keeps ID in step with PrinterSeriesType by using the enum's number as text.
            ID = ((int)PrinterSeriesType).ToString();

        }
        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "PT-29EU"
            };
            return printers;
        }
    }
}
