using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using norlenex.Editor;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Print;
using norlenex.Tests.Editor;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using ZXing;
using ZXing.Common;

namespace norlenex.Tests.PrintViews
{
    /// <summary>
    /// The tests that use the USB stand-in (one device, set by the process's environment): one at
    /// a time, after the others, as a print session also starts its own AppViewModel (the
    /// program's Instance).
    /// </summary>
    [CollectionDefinition("USB stand-in", DisableParallelization = true)]
    public class UsbStandInCollection
    {
    }

    /// <summary>
    /// xunit's order of the test collections (a new one each run), the USB stand-in's last: with
    /// the tests not run in parallel, DisableParallelization alone does not put it after the
    /// others, and a session's AppViewModel, left the program's Instance, is not the one the
    /// "Editor app" tests' App reads (UserAccountTests.App).
    /// </summary>
    public class UsbStandInLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            new DefaultTestCollectionOrderer().OrderTestCollections(testCollections).OrderBy(c => c.DisplayName == "USB stand-in");
    }

    /// <summary>
    /// The stand-in USB printer (its settings for this session; with no VID there is none, and a
    /// system printer of the name is looked for), found as the program finds it: AppViewModel
    /// starts the printer manager and selects the printer. The test application gets
    /// the program's theme and resources (as App.axaml merges them) and element views.
    /// </summary>
    internal sealed class PrintSession : IDisposable
    {
        static readonly string[] AppDictionaries =
        {
            "avares://norlenex.Editor/Languages/en-US.xaml",
            "avares://norlenex.Editor/Views/Themes/SkinBrushesLight.axaml",
            "avares://norlenex.Editor/Views/Themes/Geometrys.axaml",
            "avares://norlenex.Editor/Views/Themes/Controls.axaml",
        };

        public PrintSession(string vid, string pid, string name, string error = null, string type = null, string ribbon = null, string paper = null)
        {
            // The editor's series list is built once, at its first use: built before the stand-in
            // is plugged, it starts with the editor's own series and the stand-in's joins at its end
            // (as a printer plugged in later), so other tests' new labels keep the first series.
            _ = norlenex.Tests.Users.UserAccountTests.App;
            _ = AppViewModel.PrinterSeriesList;
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", vid);
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", pid);
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_NAME", name);
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_ERROR", error);
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_TYPE", type);
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_RIBBON", ribbon);
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PAPER", paper);
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_FILE", Record);
            // Each test runs in a new test application.
            var app = Application.Current!;
            app.Styles.Add(new FluentTheme());
            app.Styles.Add(new StyleInclude(new Uri("avares://norlenex.Editor/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
            foreach (var uri in AppDictionaries)
                app.Resources.MergedDictionaries.Add(new ResourceInclude(new Uri(uri)) { Source = new Uri(uri) });
            EditorWindow.AddElementTemplates();

            // A printer found in an earlier session is unplugged first (its device was closed).
            PrinterManager.RemoveUsbDevice(DevicePath);
            new AppViewModel();
            Until(() => AppViewModel.Instance.SelectedPrinter?.Name == name, "the stand-in printer is not selected");
            Printer = AppViewModel.Instance.SelectedPrinter;
            File.WriteAllBytes(Record, new byte[0]); // the queries of its recognition
        }

        /// <summary>Where USBManager finds the stand-in device (bus 1, address 1).</summary>
        private const string DevicePath = "/dev/bus/usb/001/001";

        public string Record { get; } = Path.GetTempFileName();

        public IPrinter Printer { get; }

        /// <summary>Runs the UI thread's jobs until the condition holds (the print thread waits on them).</summary>
        public static void Until(Func<bool> condition, string failure, int seconds = 60)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, failure);
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Opens the label's print window (the tube-marking one for a tube label), presses Print
        /// and waits until the task ends; the progress view model the program hands to its progress
        /// view.
        /// </summary>
        public PrintProgressViewModel Print(PrintLabelViewModel label, Action<PrintProgressViewModel> whilePrinting = null)
        {
            return Print(label, label is TubeLabelPrintViewModel tube ? new TubeLabelPrintView(tube) : new PrintLabelView(label), whilePrinting);
        }

        private PrintProgressViewModel Print(PrintLabelViewModel label, Window view, Action<PrintProgressViewModel> whilePrinting)
        {
            PrintProgressViewModel progress = null;
            DoActionRequestHandler handler = (s, action, args) =>
            {
                if (action == Actions.ShowPrintProgressView) progress = (PrintProgressViewModel)args;
            };
            ActionManager.Instance.DoActionRequest += handler;
            try
            {
                view.Show();
                Dispatcher.UIThread.RunJobs();
                var print = view.FindControl<Button>("PrintButton");
                print.Command.Execute(print.CommandParameter);
                Until(() => progress != null, "no print task");
                whilePrinting?.Invoke(progress);
                Until(() => progress.State is PrintTaskState.Completed or PrintTaskState.Fault or PrintTaskState.Canceled, "the task did not end");
                return progress;
            }
            finally
            {
                ActionManager.Instance.DoActionRequest -= handler;
                view.Close();
            }
        }

        /// <summary>
        /// The pages an ESC printer received: its label header (1F 3F 01: rows, margin, bytes a row,
        /// offset, page count and number, data length), then each row (16, byte count, dots).
        /// </summary>
        public List<(int Count, int Number, int[,] Dots)> EscPages()
        {
            var data = File.ReadAllBytes(Record);
            var pages = new List<(int, int, int[,])>();
            for (int i = 0; i + 15 < data.Length; i++)
            {
                if (data[i] != 0x1F || data[i + 1] != 0x3F || data[i + 2] != 0x01) continue;
                int height = data[i + 3] + 256 * data[i + 4], bytes = data[i + 7];
                int pos = i + 15;
                var dots = new int[height, bytes * 8];
                for (int y = 0; y < height; y++, pos += 2 + bytes)
                {
                    Assert.Equal(new byte[] { 0x16, (byte)bytes }, data.Skip(pos).Take(2));
                    for (int x = 0; x < bytes * 8; x++)
                        dots[y, x] = (data[pos + 2 + x / 8] >> (7 - x % 8)) & 1;
                }
                pages.Add((data[i + 9], data[i + 10], dots));
                i = pos - 1;
            }
            return pages;
        }

        /// <summary>The code a page's dots show (a printed dot is black).</summary>
        public static string Read(int[,] dots, BarcodeFormat format)
        {
            int height = dots.GetLength(0), width = dots.GetLength(1);
            var gray = new byte[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    gray[y * width + x] = (byte)(dots[y, x] == 1 ? 0 : 255);
            var source = new RGBLuminanceSource(gray, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
            var hints = new Dictionary<DecodeHintType, object> { [DecodeHintType.POSSIBLE_FORMATS] = new[] { format }, [DecodeHintType.TRY_HARDER] = true };
            return new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(source)), hints)?.Text;
        }

        public void Dispose()
        {
            foreach (var variable in new[] { "VID", "PID", "NAME", "ERROR", "TYPE", "RIBBON", "PAPER", "FILE" })
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_" + variable, null);
            USBPrinter.RemoveAllDeviceCache();
            PrinterManager.RemoveUsbDevice(DevicePath);
            // The program's view model stays this session's: its printer goes, and so does the
            // series its labels made current, or later tests' new labels would take that series.
            AppViewModel.Instance.SelectedPrinter = null;
            AppViewModel.Instance.CurrentPrinterSeries = null;
            File.Delete(Record);
        }
    }
}
