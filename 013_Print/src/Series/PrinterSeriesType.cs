/*
 * Printer series identifiers; Unknow is -1 for a series not recognised.
 */
namespace Print.Series
{
    /// <summary>
    /// 打印机序列枚举
    /// </summary>
    public enum PrinterSeriesType
    {
        Unknow = -1,
        PT50Series = 1,
        PT66Series,
        PT80Series,
        PT68Series,
        WidePrinterSeries,
        PT210Series,
        Q1Series,
        PT801Series,
        CarvingSeries,
        DriverSeries,
        Q20Series,
        PT29EUSeries,
        /// <summary>
        /// The explicit 14 skips 13, so TubeMarkingSeries, PT36EUSeries and T20Series are 15, 16
        /// and 17.
        /// </summary>
        PT3100Series = 14,
        TubeMarkingSeries,
        PT36EUSeries,
        T20Series,
    }
}
