using System.IO;
using System.Linq;
using Avalonia.Headless.XUnit;
using Norlenex.Document.Views.Elements;
using Norlenex.Templates;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Print.Printers;
using norlenex.Print.Series;
using norlenex.Print.TubeMarking;
using Xunit;

namespace norlenex.Tests.PrintViews
{
    [Collection("USB stand-in")]
    public class TubePrintTests
    {
        /// <summary>
        /// A tube-marking label of two paragraphs prints through its own print window to the
        /// stand-in tube printer (P900): the task gets the range's paragraphs, drawn by the window,
        /// and the printer the rows of both, in turn.
        /// </summary>
        [AvaloniaFact]
        public void TubePrintWindow_PrintsTheParagraphsOfTheRange()
        {
            using var session = new PrintSession("0483", "5720", "P900");
            Assert.IsType<P900>(session.Printer);
            // The outer label and both paragraphs carry the tube-marking series, with its enum
            // value written as a string.
            string series = ((int)PrinterSeriesType.TubeMarking).ToString();
            var info = new LabelInfo { Width = 30, Height = 9, SeriesID = series };
            foreach (var text in new[] { "AAAA", "BB" })
            {
                var paragraph = new LabelInfo { Width = 30, Height = 9, SeriesID = series };
                paragraph.Elements.Add(new TextElement { Text = text, Width = 20, Height = 6, FontSize = 14 });
                info.Paragraphs.Add(paragraph);
            }
            var label = new LabelViewModel(info)
            {
                SelectedTubeConsumablesType = TubeConsumablesManager.DefLabelType,
                SelectedTubeConsumablesSpec = TubeConsumablesManager.DefLabelSpec12mm,
            };
            var print = new TubeLabelPrintViewModel(label) { PrintCount = 2 };
            // The window's range is one-based, so 1..2 spans both paragraphs.
            Assert.Equal((1, 2), (print.StartParagraph, print.EndParagraph));

            var progress = session.Print(print);

            Assert.Equal(PrintTaskState.Completed, progress.State);
            var paragraphs = progress.PrintTask.PrintItem.Paragraphs;
            // The task's indices are zero-based, and each paragraph repeats PrintCount times, so 2
            // paragraphs x 2 gives the total of 4 checked next.
            Assert.Equal(new[] { (0, 2), (1, 2) }, paragraphs.Select(p => (p.ParagraphIndex, p.RepeatCount)));
            Assert.Equal(4, progress.PrintTask.GetTotalPrintCount());
            Assert.Equal(2, print.ParagraphNumber);
            Assert.Contains("1F3E03", System.Convert.ToHexString(File.ReadAllBytes(session.Record)));
        }
    }
}
