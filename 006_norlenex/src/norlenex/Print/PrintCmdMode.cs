/*
 * Command languages a printer can use: ESC, CPCL, TSPL or a custom one.
 */
namespace norlenex.Print
{
    public enum PrintCmdMode
    {
        ESC,
        CPCL,
        TSPL,
        Custom
    }
}
