using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Norlenex.BarCodes;
using Norlenex.Document.Views.Elements;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Templates;
using norlenex.Editor;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Print.MutilColorPrint;
using norlenex.Print.Printers;
using RFID;
using norlenex.Util;
using Xunit;
using ZXing;

namespace norlenex.Tests.PrintViews
{
    [Collection("USB stand-in")]
    public class PrintLabelTests
    {
        private static LabelViewModel TextAndBarcode()
        {
            var label = new LabelInfo { Width = 40, Height = 30 };
            label.Elements.Add(new TextElement { Text = "Price 4.99", Left = 5, Top = 2, Width = 30, Height = 6, FontSize = 12 });
            label.Elements.Add(new BarCodeElement { Text = "590123412345", System = BarCodeSystem.EAN_13, Left = 5, Top = 10, Width = 32, Height = 16 });
            return new LabelViewModel(label);
        }

        /// <summary>
        /// The stand-in PT-66DC is found and selected when the program starts its printer manager;
        /// the print window prints 2 copies of a label with a text and an EAN-13: the printer gets
        /// two pages (1 and 2 of 2) of the same raster, in which the barcode reads back.
        /// </summary>
        [AvaloniaFact]
        public void PrintWindow_PrintsTwoCopiesOfTheLabelToTheStandIn()
        {
            using var session = new PrintSession("0483", "5720", "PT-66DC");
            Assert.IsType<PT66DC>(session.Printer);
            var label = new PrintLabelViewModel(TextAndBarcode()) { PrintCount = 2 };

            var progress = session.Print(label);

            Assert.Equal(PrintTaskState.Completed, progress.State);
            Assert.Equal(2, progress.PrintedPageCount);
            var pages = session.EscPages();
            Assert.Equal(new[] { (2, 1), (2, 2) }, pages.Select(p => (p.Count, p.Number)));
            Assert.Equal(pages[0].Dots, pages[1].Dots);
            Assert.Equal(30 * 8, pages[0].Dots.GetLength(0));
            Assert.Equal("5901234123457", PrintSession.Read(pages[0].Dots, BarcodeFormat.EAN_13));
        }

        /// <summary>
        /// A printer that reports out of paper ends the task as a fault whose text (the progress
        /// view's) is the language's message; while printing the progress window says so (its
        /// description line was empty: the printers set Printing, it read Running), offers no
        /// continue, and closing it cancels the task, which stops before the next copy.
        /// </summary>
        [AvaloniaFact]
        public void OutOfPaperShowsTheMessage_AndCancelStopsTheTask()
        {
            using (var session = new PrintSession("0483", "5720", "PT-66DC", error: "04"))
            {
                var progress = session.Print(new PrintLabelViewModel(TextAndBarcode()));
                Assert.Equal(PrintTaskState.Fault, progress.State);
                Assert.Equal(PrinterError.OutOfPaper, progress.PrintTask.PrinterError);
                Assert.Equal(ResourceUtil.GetString("PrinterError.OutOfPaper"), progress.Description);
                Assert.False(string.IsNullOrEmpty(progress.Description));
                Assert.Empty(session.EscPages());
            }
            using (var session = new PrintSession("0483", "5720", "PT-66DC"))
            {
                var progress = session.Print(new PrintLabelViewModel(TextAndBarcode()) { PrintCount = 20 },
                    p =>
                    {
                        // The progress window as MainWindow shows it; closing it (its Cancel
                        // button) while printing cancels the task.
                        var view = new PrintProgressView(p) { DataContext = p };
                        view.Show();
                        PrintSession.Until(() => p.PrintedPageCount > 0, "nothing printed");
                        Assert.Equal(ResourceUtil.GetString("PrintTaskState.Printing"), view.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Name == "NormalTip").Text);
                        // A printing task is not continued (it would print a second time).
                        var resume = view.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, ResourceUtil.GetString("PrintTask.Continue")));
                        Assert.False(resume.IsVisible);
                        view.Close();
                    });
                Assert.Equal(PrintTaskState.Canceled, progress.State);
                Assert.InRange(session.EscPages().Count, 1, 19);
            }
        }

        /// <summary>
        /// A task that ends as a fault because the printer is not ready (out of paper) gives the
        /// printer back: it goes Idle again rather than staying Printing.
        /// </summary>
        [AvaloniaFact]
        public void OutOfPaperFault_LeavesThePrinterIdle()
        {
            using (var session = new PrintSession("0483", "5720", "PT-66DC", error: "04"))
            {
                var progress = session.Print(new PrintLabelViewModel(TextAndBarcode()));
                Assert.Equal(PrintTaskState.Fault, progress.State);
                PrintSession.Until(() => session.Printer.State == PrinterState.Idle, "the printer stays " + session.Printer.State, 10);
            }
        }

        /// <summary>
        /// The print preview's guides say the sizes they measure: a vertical label lies turned, so
        /// a 60 x 40 one is 40 mm across and 60 mm down (the texts said its width across).
        /// </summary>
        [AvaloniaFact]
        public void PrintPreview_GuidesOfAVerticalLabel_SayItsTurnedSize()
        {
            using var session = new PrintSession("0483", "5720", "PT-66DC");
            var info = new LabelInfo { Width = 60, Height = 40, DocumentDirection = Norlenex.Documents.DocumentDirection.Vertical };
            var view = new PrintLabelView(new PrintLabelViewModel(new LabelViewModel(info)));
            view.Show();
            PrintSession.Until(() => view.FindControl<Grid>("LabelPrivewGrid").IsVisible, "no preview");
            string Guide(string grid) => view.FindControl<Grid>(grid).GetVisualDescendants().OfType<TextBlock>().Single().Text;
            Assert.Equal(("40 mm", "60 mm"), (Guide("WidthTipGrid"), Guide("HeightTipGrid")));
            view.Close();
        }

        /// <summary>
        /// A multi-colour print takes one pass per colour the printed elements use (transparent
        /// ones aside), in element order, each named by its colour type (1E90FF is Blue, any
        /// other colour Custom); the print item carries them.
        /// </summary>
        [AvaloniaFact]
        public void MultiColourPrint_TakesOnePassPerColour()
        {
            using var session = new PrintSession("0483", "5720", "PT-66DC");
            var info = new LabelInfo { Width = 40, Height = 30 };
            info.Elements.Add(new TextElement { Text = "A", Foreground = "ffff0000", Width = 10, Height = 6 });
            info.Elements.Add(new TextElement { Text = "B", Foreground = "ff1e90ff", Width = 10, Height = 6 });
            info.Elements.Add(new TextElement { Text = "C", Foreground = "ffff0000", Background = "ff123456", Width = 10, Height = 6 });
            var colours = new MutilColorPrintViewModel(new LabelViewModel(info));

            Assert.Equal(new[] { ColorType.Red, ColorType.Blue, ColorType.Custom }, colours.ColorInfos.Select(c => c.Model.ColorType));
            Assert.Equal(colours.ColorInfos.Select(c => c.Model), colours.GetPrintItem().ColorInfos);
            Assert.Same(colours.ColorInfos[0], colours.SelectedColor);

            // Once every colour is printed, another one can still be picked.
            foreach (var colour in colours.ColorInfos)
                colour.IsPrinted = true;
            colours.SelectedColor = colours.ColorInfos[1];
            Assert.Same(colours.ColorInfos[1], colours.SelectedColor);
        }

        /// <summary>
        /// An RFID label's print item writes its RFID element's text as hex bytes (an odd digit
        /// count padded with 0) with the element's tag type and position; without one, nothing.
        /// </summary>
        [AvaloniaFact]
        public void RfidLabel_PrintItemCarriesTheTagData()
        {
            using var session = new PrintSession("0483", "5720", "PT-66DC");
            var info = new LabelInfo { Width = 40, Height = 30 };
            info.Elements.Add(new RFIDElement { Text = "E2801A3", RFIDType = RFIDType.ISO18K6C, RFIDPosition = RFIDPosition.End, Width = 30, Height = 6 });
            var item = new PrintLabelViewModel(new LabelViewModel(info)).GetPrintItem();
            Assert.True(item.WriteRFID);
            Assert.Equal(new byte[] { 0xE2, 0x80, 0x1A, 0x30 }, item.RFIDData);
            Assert.Equal((RFIDType.ISO18K6C, RFIDPosition.End), (item.RFIDType, item.RFIDPosition));
            Assert.False(new PrintLabelViewModel(TextAndBarcode()).GetPrintItem().WriteRFID);
        }
    }
}
