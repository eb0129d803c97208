/*
 * Static helpers that classify a PrinterSeriesType: they give the default series, check for
 * tube-marking groups and split types into family and industrial series. Industrial is defined by
 * exclusion, so any type that is neither tube marking nor family counts as industrial, including
 * Unknow.
 */
namespace norlenex.Print.Series
{
    public class PrinterSeriesTypes
    {
        public static PrinterSeriesType DefaultPrinterSeriesType
        {
            // This is PT50Series, whose class sets a 50 by 30 default label.
            get { return PrinterSeriesType.PT50Series; }
        }
        /// <summary>
        /// 指定打印机系类型是管打印机系类型
        /// </summary>
        /// <param name="printerSeriesType">打印机系类型</param>
        /// <returns>指定打印机系类型是管打印机系类型：true; 指定打印机系类型其他打印机系类型：false</returns>
        public static bool IsTubeMarkingSeries(PrinterSeriesType printerSeriesType)
        {
            return printerSeriesType == PrinterSeriesType.TubeMarkingSeries;
        }

        /// <summary>
        /// 指定打印机系类型是管打印机系类型, TF980S系列或宽幅机系列
        /// </summary>
        /// <param name="printerSeriesType">打印机系类型</param>
        /// <returns>指定打印机系类型是管打印机系类型, TF980S系列或宽幅机系列：true; 系其他打印机系类型：false</returns>
        public static bool IsTubeMarkingOrTF980SSeriesOrWidePrinterSeries(PrinterSeriesType printerSeriesType)
        {
            // It returns true for exactly three types: TubeMarkingSeries, TF980SSeries and
            // WidePrinterSeries.
            return (printerSeriesType == PrinterSeriesType.TubeMarkingSeries) || (printerSeriesType == PrinterSeriesType.TF980SSeries) || (printerSeriesType == PrinterSeriesType.WidePrinterSeries);
        }

        /// <summary>
        /// 指定打印机系类型是否是工业级打印机类型
        /// </summary>
        /// <param name="printerSeriesType">打印机系类型</param>
        /// <returns>指定打印机系类型是工业级打印机类型：true; 否则为：false</returns>
        public static bool IsIndustrialSeries(PrinterSeriesType printerSeriesType)
        {
            // For example, PT50Series gives true and PT210Series gives false. A new family type
            // must be added to IsFamilySeries, or it will be treated as industrial.
            return (!IsTubeMarkingSeries(printerSeriesType)) && (!IsFamilySeries(printerSeriesType));
        }

        /// <summary>
        /// 指定打印机系类型是否是家用打印机类型
        /// </summary>
        /// <param name="printerSeriesType">打印机系类型</param>
        /// <returns>指定打印机系类型是家用打印机类型：true; 否则为：false</returns>
        public static bool IsFamilySeries(PrinterSeriesType printerSeriesType)
        {
            // Only PT210Series and Q1Series count as family series.
            return (printerSeriesType == PrinterSeriesType.PT210Series) || (printerSeriesType == PrinterSeriesType.Q1Series);
        }
    }
}
