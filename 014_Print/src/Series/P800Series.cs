/*
 * Configures the P800* series: right-side paper position, 10 mm left and top margins, a 72 mm
 * maximum print width, a 50 x 30 default label, labels down to 1 x 1 and the driver series type;
 * it lists no printers.
 */
using System.Collections.Generic;

namespace Print.Series
{
    /// <summary>
    /// D 线缆标打印机系列
    /// </summary>
    public class P800Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.Name = "P800*";
            this.IsAnyAngleRotateEnabled = true;
            this.DefaultMarginLeft = 10;
            this.DefaultMarginTop = 10;
            this.MaxPrintWidth = 72;
            this.PaperPosition = PrintPosition.Right;
            this.IconPath = "pack://application:,,,/Print;component/Images/80.png";
            this.DefaultWidth = 50;
            this.DefaultHeight = 30;
            this.MinLabelWidth = 1;
            this.MinLabelHeight = 1;
            this.PrinterSeriesType = PrinterSeriesType.DriverSeries;
            this.ID = 10.ToString();

        }
        /// <summary>
        /// 设置该系列下的打印机列表。
        /// </summary>
        public override List<string> GetPrinters()
        {
            // Returns a new empty list on every call.
            List<string> list = new List<string>();
            return list;
        }
    }
}
