/*
 * The units for document sizes; Pixel is the enum's default, but Document picks Millimeter.
 */
namespace Norlenex.Documents
{
    public enum DocumentSizeUnit
    {
        Pixel,
        Millimeter
    }

}
