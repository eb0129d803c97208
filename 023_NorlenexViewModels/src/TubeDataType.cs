using System.Windows;
using Norlenex.Models.Labels.Tubes;

namespace Norlenex.ViewModels
{
    /// <summary>
    /// Builds the print visual for one tube paragraph at the given scale.
    /// </summary>
    public delegate FrameworkElement GetTubePrintUIHandler(ParagraphViewModel paragraphVM, double scale);
}
