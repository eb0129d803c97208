/*
 * PT20Pro variant opened by device path whose defaults, applied after the base ones, set the
 * PT-51DC name with EnabledDefaultName on, left and right margins of 1, top margin 0.25, width
 * limit 48, Q20 series and right-side print position.
 */
namespace Print.Printers
{

    /// <summary>
    /// 多彩线号机1（USB)  连续打印D版机器
    /// </summary>
    /// <remarks>高仿TP51PC3</remarks>
    public class PT51DC1 : PT20Pro
    {
        public PT51DC1(string vPath) : base(vPath)
        {
        }
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT-51DC";
            EnabledDefaultName = true;
            DefaultMarginLeft = 1;
            DefaultMarginTop = 0.25;
            DefaultMarginRight = 1;
            MaxPrintWidth = 48;
            IconPath = "pack://application:,,,/Print;component/Images/PT51.png";
            SeriesType = Series.PrinterSeriesType.Q20Series;
            this.PrintPosition = PrintPosition.Right;
        }

    }
}
