/*
 * Sets the defaults for the PT-68 series, which uses the same icon and 50×30 default label as
 * PT66Series. It switches RFID on and offers a single RFID type, replacing the base's empty list.
 * The series lists the models 60DC and 68DC.
 */
using System.Collections.Generic;
using Print.Recognizers;
using RFID;

namespace Print.Series
{
    /// <summary>
    /// 型号参数
    /// </summary>
    public class PT68Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT-68*";
            DefaultMarginLeft = 0;//防止打印内容显示不完整
            DefaultMarginTop = 0;//防止打印内容显示不完整
            IconPath = "pack://application:,,,/Print;component/Images/66.png";
            DefaultWidth = 50;
            DefaultHeight = 30;

            IsRFIDEnabled = true;
            // A new list is built here rather than added to, so PRINTER_ALN_9620 is the only RFID
            // type.
            RFIDTypes = new List<RFIDType>();
            RFIDTypes.Add(RFIDType.PRINTER_ALN_9620);
            PrinterSeriesType = PrinterSeriesType.PT68Series;
            ID = ((int)PrinterSeriesType).ToString();
        }
        public override List<string> GetPrinters()
        {
            var printers = new List<string>()
            {
                "60DC",
                "68DC",
            };
            return printers;
        }


    }
}
