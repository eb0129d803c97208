/*
 * Callback signature raised with a print task and an Avalonia colour.
 */
using Avalonia.Media;

namespace norlenex.Print
{
    public delegate void ColorPrintedEventHandler(PrintTask sender, Color color);
}
