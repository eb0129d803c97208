/*
 * Callback signature that builds an Avalonia control for a page at a given scale.
 */
using Avalonia.Controls;
using norlenex.Util;

namespace norlenex.Print
{
    public delegate Control GetPrintUIHandler(int pageNumber, double scale);
}
