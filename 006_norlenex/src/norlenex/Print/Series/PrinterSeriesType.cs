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
        /// <summary>
        /// Names the editor (010) uses. TubeMarking, TubeMarkingMachine and t20 name the series
        /// above; the others have numbers of their own from 100 on (their server ids are not in
        /// the tree).
        /// </summary>
        TubeMarking = TubeMarkingSeries,
        TubeMarkingMachine = TubeMarkingSeries,
        t20 = T20Series,
        None = 100,
        NetTubeMarkingSeries,
        Custom,
        Series,
        Paper,
        AutoWidthZipper,
        ZipperMarking,
        FuturePrinterSeries,
        Driver_UnKnow,
        S10,
        S14,
        P50,
        U101,
        PC320,
        TP76I,
        BSE40,
        Kts10,
        cn980,
        XFPlusMachine,
        NORLENEX_Series,
        PUTYC7_Series,
        TN30_Series,
        USBNET_TF980Series,
        NORLENEX_NT60,
        NORLENEX_NT210,
        NORLENEX_NT240,
        NORLENEX_F360,
        NORLENEX_NT30,
        NORLENEX_TP80,
        NORLENEX_TF980,
        NORLENEX_TP98,
    }
}
