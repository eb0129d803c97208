/*
 * Callback signature that supplies the image for a given page number.
 */
using Avalonia.Media.Imaging;
using norlenex.Util;

namespace norlenex.Print
{
    public delegate IImage GetPrintImageHandler(int pageNumber);
}
