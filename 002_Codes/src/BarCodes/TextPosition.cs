/*
 * Places text nowhere, above or below the code.
 */
namespace Codes.BarCodes
{
    public enum TextPosition
    {
        None = 0,
        Top = 1,
        Bottom = 2,
    }
}
