using System.Windows;

namespace Norlenex.ViewModels
{
    /// <summary>
    /// Builds the visual for one page of a label at the given scale.
    /// </summary>
    public delegate FrameworkElement GetPrintUIHandler(PrintLabelViewModel labelVM, int pageNumber, double scale);
}
