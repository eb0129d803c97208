/*
 * Optional printer capability that reports a paper size, which may be null.
 */
namespace norlenex.Print
{
    public interface IGetPaperSizeEnabledPrinter
    {
        double? GetPaperSize();
    }
}
