/*
 * Optional printer capability that reports a paper size as a nullable double.
 */
namespace Print
{
    public interface IGetPaperSizeEnabledPrinter
    {
        double? GetPaperSize();
    }
}
