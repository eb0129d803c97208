/*
 * Text encodings that the code factory maps to .NET Encoding objects.
 */
namespace Codes.TwoDimensionalCodes
{
    public enum TwoDimensionalCodeEncoding
    {
        UTF_8 = 1,
        GBK = 2,
        ISO8859_1 = 3,
    }
}
