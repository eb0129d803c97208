/*
 * Callback type that builds an Avalonia control for a paragraph view model at a scale.
 */
using Avalonia.Controls;

namespace norlenex.Editor.ViewModels
{
    public delegate Control GetTubePrintUIHandler(ParagraphViewModel paragraphVM, double scale);
}
