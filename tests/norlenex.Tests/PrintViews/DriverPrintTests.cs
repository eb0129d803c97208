using System;
using System.IO;
using Avalonia.Headless.XUnit;
using Norlenex.BarCodes;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Templates;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Print.Series;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using ZXing;

namespace norlenex.Tests.PrintViews
{
    [Collection("USB stand-in")]
    public class DriverPrintTests
    {
        /// <summary>
        /// The system's printers (the CUPS stand-in stubs/cups on PATH, one queue "Office") are
        /// listed when the program starts its printer manager; the print window prints 2 copies of
        /// a driver-series label as one lp job (the queue, 2 copies, the printer's 203 ppi) whose
        /// PNG is the label at 8 px/mm with its barcode. A queue lp refuses faults the task.
        /// </summary>
        [AvaloniaFact]
        public void PrintWindow_PrintsToASystemPrinterThroughLp()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "norlenex.sln"))) root = root.Parent;
            string dir = Directory.CreateTempSubdirectory().FullName, path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root.FullName, "stubs", "cups") + ":" + path);
            Environment.SetEnvironmentVariable("NORLENEX_STUB_CUPS_PRINTERS", "Office");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_CUPS_DIR", dir);
            try
            {
                using var session = new PrintSession(null, null, "Office");
                Assert.IsType<PrinterDriver>(session.Printer);
                var info = new LabelInfo { Width = 40, Height = 30, SeriesID = ((int)PrinterSeriesType.DriverSeries).ToString() };
                info.Elements.Add(new BarCodeElement { Text = "590123412345", System = BarCodeSystem.EAN_13, Left = 5, Top = 5, Width = 32, Height = 18 });

                var progress = session.Print(new PrintLabelViewModel(new LabelViewModel(info)) { PrintCount = 2 });

                Assert.Equal(PrintTaskState.Completed, progress.State);
                Assert.Equal(2, progress.PrintedPageCount);
                Assert.Equal(new[] { "1 Office copies=2 ppi=203" }, File.ReadAllLines(Path.Combine(dir, "jobs.log")));
                using var png = Image.Load<Rgba32>(Path.Combine(dir, "1-Office.png"));
                var dots = new int[png.Height, png.Width];
                for (int y = 0; y < png.Height; y++)
                    for (int x = 0; x < png.Width; x++)
                        dots[y, x] = png[x, y].A > 127 && png[x, y].R < 128 ? 1 : 0;
                Assert.Equal((40 * 8, 30 * 8), (png.Width, png.Height));
                Assert.Equal("5901234123457", PrintSession.Read(dots, BarcodeFormat.EAN_13));

                // The queue is gone from the system since it was listed: lp refuses it.
                Environment.SetEnvironmentVariable("NORLENEX_STUB_CUPS_PRINTERS", "Lab");
                progress = session.Print(new PrintLabelViewModel(new LabelViewModel(info)));
                Assert.Equal(PrintTaskState.Fault, progress.State);
                Assert.Single(File.ReadAllLines(Path.Combine(dir, "jobs.log")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("NORLENEX_STUB_CUPS_PRINTERS", null);
                Environment.SetEnvironmentVariable("NORLENEX_STUB_CUPS_DIR", null);
                AppViewModel.Instance?.RefreshPrinters(); // the queue leaves the program's list
                Directory.Delete(dir, true);
            }
        }
    }
}
