/*
 * Printer series with fixed numeric values; Unknow is -1, and 13 and 15 are not assigned.
 */
namespace Print.Series
{
    public enum PrinterSeriesType
    {
        Unknow = -1,
        // Q Series
        PT50Series = 1,
        PT66Series = 2,
        PT80Series = 3,
        PT68Series = 4,
        WidePrinterSeries = 5,
        PT210Series = 6,
        Q1Series = 7,
        PT801Series = 8,
        CarvingSeries = 9,
        DriverSeries = 10,
        Q20Series = 11,
        PT29EUSeries = 12,
        PT3100Series = 14,
        PT36EUSeries = 16
    }

}
