/*
 * Callback type that builds an Avalonia control for one print page at a scale.
 */
using Avalonia.Controls;

namespace norlenex.Editor.ViewModels
{
    public delegate Control GetPrintUIHandler(PrintLabelViewModel labelVM, int pageNumber, double scale);
}
