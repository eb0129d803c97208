using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Norlenex.BarCodes;
using Norlenex.Document.Views.Elements;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Paths;
using norlenex.Editor;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Print.Printers;
using norlenex.Print.Printers.MS;
using norlenex.Print.Series;
using Norlenex.Documents;
using norlenex.Tests.Labels;
using norlenex.Tests.Users;
using Xunit;
using ZXing;

namespace norlenex.Tests.PrintViews
{
    [Collection("USB stand-in")]
    public class PrinterFamilyTests
    {
        /// <summary>
        /// The frames a PT3100 received (53 … 50, 5E-escaped), unescaped: sequence, command,
        /// status, parameters (the checksum dropped).
        /// </summary>
        private static List<byte[]> Pt3100Frames(byte[] data)
        {
            var frames = new List<byte[]>();
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != 0x53) continue;
                var body = new List<byte>();
                for (i++; data[i] != 0x50; i++)
                    body.Add(data[i] != 0x5E ? data[i] : data[++i] switch { 0x03 => (byte)0x53, 0x0E => (byte)0x5E, _ => (byte)0x50 });
                frames.Add(body.Take(body.Count - 1).ToArray());
            }
            return frames;
        }

        /// <summary>
        /// A plugged PT3100P (0483/5054, its tape 12 mm) is selected; the new-label window makes
        /// its series' label as it shows it, 100 x 12 mm lying along the tape (it was made 50 mm
        /// and upright). Given a text and a Code 128, the label prints through its print window
        /// (it did nothing: the printer opened a device path Linux has not): the paper-size query
        /// is answered 12 mm, the printer is cleared, set (margin, density, cut, mirror) and sent
        /// the image's runs of inked columns, in which the barcode reads back, then the print
        /// command with the image's width.
        /// </summary>
        [AvaloniaFact]
        public void PT3100P_NewLabel_PrintsToTheStandIn()
        {
            _ = UserAccountTests.App;
            using var session = new PrintSession("0483", "5054", "PT-3100P", paper: "12");
            using var resources = new EditorResources();
            var app = AppViewModel.Instance;
            string series = app.Settings.PrinterSeries;
            try
            {
                var printer = Assert.IsType<PT3100P>(session.Printer);
                var (window, label) = NewLabelTests.ShowNewLabelWindow();
                label.PrinterSeriesVM = Assert.Single(AppViewModel.PrinterSeriesVMList, vm => vm.Model.PrinterSeriesType == PrinterSeriesType.PT3100Series);
                Dispatcher.UIThread.RunJobs();
                NewLabelTests.Ok(window);
                Assert.Equal((100d, 12d, DocumentDirection.Horizontal), (label.Width, label.Height, label.DocumentDirection));

                label.Add(new TextElement { Text = "PT-1", Left = 0, Top = 0, Width = 20, Height = 2, FontSize = 5 });
                label.Add(new BarCodeElement { Text = "PT3100", System = BarCodeSystem.Code_128, Left = 0, Top = 2, Width = 40, Height = 6, FontSize = 5 });
                var progress = session.Print(new PrintLabelViewModel(label));

                Assert.Equal(PrintTaskState.Completed, progress.State);
                var frames = Pt3100Frames(File.ReadAllBytes(session.Record));
                // Paper size, state, clear, settings, (image rows), print, state.
                Assert.Equal(new byte[] { 0x51, 0x52, 0x21, 0x61, 0x2F, 0x52 }, frames.Select(f => f[1]).Where(c => c != 0x22));
                Assert.Equal(new byte[] { (byte)label.PageMargin, 0, 1, 0 }, frames.Single(f => f[1] == 0x61).Skip(3));
                var start = frames.Single(f => f[1] == 0x2F);
                int width = start[5] + 256 * start[6];
                Assert.Equal(new byte[] { 0, 1 }, start.Skip(3).Take(2));
                var rows = frames.Where(f => f[1] == 0x22).ToList();
                var dots = new int[rows.Max(f => f[5] + 256 * f[6]) + 8, width];
                foreach (var f in rows)
                {
                    // Start column, band row and column count, then a byte a column (bit r: row r).
                    int x0 = f[3] + 256 * f[4], y0 = f[5] + 256 * f[6], count = f[7] + 256 * f[8];
                    Assert.Equal(9 + count, f.Length);
                    for (int i = 0; i < count; i++)
                        for (int r = 0; r < 8; r++)
                            dots[y0 + r, x0 + i] = (f[9 + i] >> r) & 1;
                }
                Assert.Equal(System.Math.Round(label.Width * printer.PixelCountPerMM), width);
                Assert.Equal("PT3100", PrintSession.Read(dots, BarcodeFormat.CODE_128));
            }
            finally
            {
                NewLabelTests.RemoveLabelTabs(app);
                app.Settings.PrinterSeries = series;
            }
        }

        /// <summary>
        /// A GarviMex device (0519/2013) that answers its type query with 19 (the stand-in's type
        /// setting; it never answered, so the device was always a T6000AC) is a PTM_300HC, the
        /// carving and multi-colour printer. A label of its series made in the new-label window
        /// offers the multi-colour print (the top menu's button); printed through the multi-colour
        /// print window (its one colour, black, the ribbon the printer reports), the printer gets
        /// its initialisation, print type, settings, the raster (1D 76 30: bytes a row, rows) in
        /// which the barcode reads back, and the finish command, whose reply the pass reads (it
        /// lost it to a read left running and waited out its 40 s). A carving rectangle added beside
        /// them and the label printed through the print window: the raster holds the barcode and not
        /// the rectangle's outline (it was inked), then the switch to carving mode with the length
        /// of the path text that follows; the stand-in's carving-finished reply is read at once
        /// (the print waited out reads of 20 s and 6 x 60 s). With no ribbon colour read, a
        /// multi-colour print cancelled while it waits for the ribbon change ends.
        /// </summary>
        [AvaloniaFact]
        public void CarvingPrinter_IsRecognised_AndPrintsInColours()
        {
            // The raster (1D 76 30: bytes a row, rows, then the rows' dots).
            static int[,] Raster(byte[] data)
            {
                int at = System.Convert.ToHexString(data).IndexOf("1D763000") / 2;
                int bytes = data[at + 4] + 256 * data[at + 5], rows = data[at + 6] + 256 * data[at + 7];
                var dots = new int[rows, bytes * 8];
                for (int y = 0; y < rows; y++)
                    for (int x = 0; x < bytes * 8; x++)
                        dots[y, x] = (data[at + 8 + y * bytes + x / 8] >> (7 - x % 8)) & 1;
                return dots;
            }

            _ = UserAccountTests.App;
            using var session = new PrintSession("0519", "2013", "PTM_300HC", type: "19", ribbon: "0B");
            using var resources = new EditorResources();
            var app = AppViewModel.Instance;
            string series = app.Settings.PrinterSeries;
            try
            {
                Assert.IsType<PTM_300HC>(session.Printer);
                var (window, label) = NewLabelTests.ShowNewLabelWindow();
                label.PrinterSeriesVM = Assert.Single(AppViewModel.PrinterSeriesVMList, vm => vm.Model.PrinterSeriesType == PrinterSeriesType.CarvingSeries);
                Dispatcher.UIThread.RunJobs();
                NewLabelTests.Ok(window);
                Assert.Same(label, app.EditingLabel);
                Assert.True(app.IsMutilColorPrintEnabled);

                label.Add(new TextElement { Text = "CARVE-1", Left = 5, Top = 5, Width = 40, Height = 8, FontSize = 16 });
                label.Add(new BarCodeElement { Text = "PTM300", System = BarCodeSystem.Code_128, Left = 5, Top = 15, Width = 50, Height = 45 });
                var watch = System.Diagnostics.Stopwatch.StartNew();
                var progress = session.Print(new MutilColorPrintViewModel(label));

                Assert.Equal(PrintTaskState.Completed, progress.State);
                Assert.True(watch.Elapsed.TotalSeconds < 40, $"the pass waited out its reply: {watch.Elapsed}");
                var data = File.ReadAllBytes(session.Record);
                string hex = System.Convert.ToHexString(data);
                // State, initialise, print type (print, cut), ribbon, state, cut before the last
                // colour, then the settings (speed 1A 33 ...).
                Assert.StartsWith("1004041B401A23191D4936221004041A23191A33", hex);
                Assert.Equal("PTM300", PrintSession.Read(Raster(data), BarcodeFormat.CODE_128));
                Assert.EndsWith("1D564200", hex.Substring(0, hex.LastIndexOf("100404")));

                label.Add(new RectangleElement { IsCarvingPath = true, IsCarve = true, StrokeThickness = label.GetElementBorderThickness(), Left = 60, Top = 15, Width = 30, Height = 40 });
                File.WriteAllBytes(session.Record, new byte[0]);
                watch.Restart();
                Assert.Equal(PrintTaskState.Completed, session.Print(new PrintLabelViewModel(label)).State);
                Assert.True(watch.Elapsed.TotalSeconds < 15, $"the print waited out a reply: {watch.Elapsed}");
                data = File.ReadAllBytes(session.Record);
                var dots = Raster(data);
                Assert.Equal("PTM300", PrintSession.Read(dots, BarcodeFormat.CODE_128));
                // Nothing is inked right of the barcode (it ends at 55 mm), where the rectangle lies.
                int right = (int)(58 * session.Printer.PixelCountPerMM);
                Assert.Equal(0, Enumerable.Range(right, dots.GetLength(1) - right).Sum(x => Enumerable.Range(0, dots.GetLength(0)).Count(y => dots[y, x] == 1)));
                int switchAt = System.Convert.ToHexString(data).IndexOf("00001A3C4D5E6F") / 2;
                string path = System.Text.Encoding.ASCII.GetString(data, switchAt + 11, System.BitConverter.ToInt32(data, switchAt + 7));
                Assert.Matches(@"^IN;.*;U\d+,\d+;(D\d+,\d+;){4}U0,0;@;@;\0\0$", path);

                // A printer whose ribbon colour can't be read waits for the lid to be opened and
                // closed; cancelled there, the print ends (the wait went on polling the lid).
                System.Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_RIBBON", null);
                progress = session.Print(new MutilColorPrintViewModel(label), p =>
                {
                    PrintSession.Until(() => p.PrintTask.State == PrintTaskState.NeedChangeRibbon, "no ribbon-change wait");
                    p.CancelPrintCommand.Execute(null);
                });
                Assert.Equal(PrintTaskState.Canceled, progress.State);
                PrintSession.Until(() => session.Printer.State == PrinterState.Idle, "the ribbon-change wait went on", 10);
            }
            finally
            {
                NewLabelTests.RemoveLabelTabs(app);
                app.Settings.PrinterSeries = series;
            }
        }
    }
}
