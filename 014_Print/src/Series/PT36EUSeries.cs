/*
 * Sets the defaults for the PT-36EU series on top of the base values: zero default margins, a
 * default 24×38 label, label sizes from 6 to 200 in each direction, and a print width cap of 32.
 * The series lists one model, PT-36EU.
 */
using System.Collections.Generic;
using Print.Recognizers;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class PT36EUSeries : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            DefaultMarginLeft = 0;//防止打印内容显示不完整
            DefaultMarginTop = 0;//防止打印内容显示不完整
            IconPath = "pack://application:,,,/Print;component/Images/PT-36EU.png";
            Name = "PT-36EU*";
            DefaultWidth = 24;
            DefaultHeight = 38;

            MaxLabelHeight = 200;
            MinLabelHeight = 6;
            MaxLabelWidth = 200;
            MaxPrintWidth = 32;
            MinLabelWidth = 6;
            PrinterSeriesType = PrinterSeriesType.PT36EUSeries;
            // The ID follows PrinterSeriesType, so it is the enum's number as text.
            ID = ((int)PrinterSeriesType).ToString();

        }
        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "PT-36EU"
            };
            return printers;
        }
    }
}
