/*
 * Configures one ESC printer model. It keeps the base setup, then sets the name, margins, a 48
 * print width, the icon, right-side print position and series, and allows 20 failed state reads.
 */
using Utils;
using Common.Apps;
using Print.Series;
using Print.Printers.Helpers;
using Print.Printers.Categorys;
using USB;

namespace Print.Printers
{
    public class C52DC : ESCPrinter
    {
        public C52DC(string vpath)
            : base(vpath)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            // The base defaults are applied first, so the assignments below overwrite them.
            base.InitializeDefaultProperty();
            DefaultName = "C52DC";
            DefaultMarginLeft = 1;
            DefaultMarginTop = 0.25;
            DefaultMarginRight = 1;
            MaxPrintWidth = 48;
            IconPath = "pack://application:,,,/Print;component/Images/PT51.png";
            PrintPosition = PrintPosition.Right;
            SeriesType = PrinterSeriesType.PT50Series;
        }

        /// <summary>
        /// 获取机器获取机器状态失败尝试的次数
        /// </summary>
        /// <returns></returns>
        protected override int GetMaxTryGetStateCount()
        {
            return 20;
        }
    }
}
