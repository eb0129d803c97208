/*
 * Declares the delegate type that builds a printable UI element for one paragraph at a given
 * pixels-per-millimetre scale.
 */
using Print;
using Norlenex.Documents;
using Utils;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Views;
using Norlenex.Templates;
using System.Windows;
using Norlenex.WebApi.Model;

namespace Norlenex.ViewModels
{
    public delegate FrameworkElement GetTubePrintUIHandler(ParagraphViewModel paragraphVM, double pixsPerMM);
}
