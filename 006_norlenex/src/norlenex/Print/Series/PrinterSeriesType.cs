namespace norlenex.Print.Series
{
    public enum PrinterSeriesType
    {
        Unknow = -1,
        PT50Series = 1,
        PT66Series = 2,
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
        /// PT29EUSeries is 12, so 13 is skipped, and the next three are 15 to 17.
        /// </summary>
        PT3100Series = 14,
        TubeMarkingSeries,
        PT36EUSeries,
        T20Series,
        BarcodeSeries = 40,
        TF980SSeries = 34,
    }
}
