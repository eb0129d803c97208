/*
 * Callback signature for the print colour; its nullable return lets it give no colour.
 */
using Avalonia.Media;
using norlenex.Util;

namespace norlenex.Print
{
    public delegate Color? GetPrintColorHandler();
}
