using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using norlenex.Print;
using norlenex.Print.TubeMarking;
using norlenex.Util;
using Xunit;
using IImage = norlenex.Util.IImage;

namespace norlenex.Tests.Print
{
    /// <summary>
    /// The stand-in network printer (stubs/NetPrinter) run as its own program on a free loopback
    /// port, recording to a temporary file; the NetPrinterPort setting points at it.
    /// </summary>
    public sealed class NetPrinterStandIn : IDisposable
    {
        private readonly Process _process;

        public NetPrinterStandIn()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // The test runs from tests/norlenex.Tests/bin/<Configuration>/net10.0.
            string configuration = dir.Parent.Name;
            while (!File.Exists(Path.Combine(dir.FullName, "norlenex.sln"))) dir = dir.Parent;
            string program = Path.Combine(dir.FullName, "stubs", "NetPrinter", "bin", configuration, "net10.0", "NetPrinter.dll");
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
            foreach (var arg in new[] { program, "--Port=0", "--File=" + Record }) start.ArgumentList.Add(arg);
            _process = Process.Start(start);
            Port = int.Parse(_process.StandardOutput.ReadLine().Split('=')[1]);
            Utils.ConfigUtil.SetConfigValue("NetPrinterPort", Port.ToString());
        }

        public int Port { get; }

        public string Record { get; } = Path.GetTempFileName();

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            File.Delete(Record);
        }
    }

    [Collection("USB stand-in")]
    public class NetPrintTests
    {
        /// <summary>
        /// A tube label printed to the stand-in network printer (connected by 127.0.0.1) arrives
        /// there as the same commands the same model gets over USB (the USB stand-in as a P900),
        /// the printer's status queries answered over the socket; an address where nothing
        /// listens gives no printer.
        /// </summary>
        [AvaloniaFact]
        public void PrintsATubeLabelAsOverUsb()
        {
            using var standIn = new NetPrinterStandIn();
            string usbFile = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", "0483");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", "5720");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_NAME", "P900");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_FILE", usbFile);
            try
            {
                var inserted = new ManualResetEventSlim();
                IPrinter usbPrinter = null;
                var manager = new PrinterManager();
                manager.PrinterInserted += (s, p) => { usbPrinter = p; inserted.Set(); };
                Assert.True(inserted.Wait(30000), "no USB printer inserted");
                File.WriteAllBytes(usbFile, new byte[0]); // the name queries of its recognition
                Print(usbPrinter);

                USBPrinter netPrinter = manager.ConnectNetPrinter("127.0.0.1");
                Assert.Equal(usbPrinter.GetType(), netPrinter.GetType());
                Print(netPrinter);
                // The stand-in records on its own: the last write may still be on its way.
                SpinWait.SpinUntil(() => new FileInfo(standIn.Record).Length >= new FileInfo(usbFile).Length, 5000);

                // The TCP client's heartbeat (FF 16 AA) is the one thing a USB device does not get.
                string sent = Convert.ToHexString(File.ReadAllBytes(standIn.Record)).Replace("FF16AA", "");
                Assert.Equal(Convert.ToHexString(File.ReadAllBytes(usbFile)), sent);
                Assert.Contains("1F3E03", sent);

                Assert.Null(manager.ConnectNetPrinter("127.0.0.2"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", null);
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", null);
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_NAME", null);
                USBPrinter.RemoveAllDeviceCache();
                File.Delete(usbFile);
            }
        }

        /// <summary>One paragraph: a 10 x 5 mm label with a black frame.</summary>
        private static void Print(IPrinter printer)
        {
            var label = new Border { Width = 80, Height = 40, Background = Brushes.White, BorderBrush = Brushes.Black, BorderThickness = new Avalonia.Thickness(4) };
            label.Measure(new Avalonia.Size(80, 40));
            label.Arrange(new Avalonia.Rect(0, 0, 80, 40));
            IImage page = new BigUIImage(label);

            var item = new PrintItem
            {
                Width = 10, Height = 5, Density = 3, Material = TubeConsumablesManager.DefLabelSpec12mm,
                HalfCutMode = HalfCutMode.None,
                Paragraphs = new System.Collections.Generic.List<ParagraphInfo> { new ParagraphInfo { RepeatCount = 1 } },
            };
            var task = (TubeMarkingPrintTask)printer.CreatePrintTask(item, 1);
            task.GetParagraphImageHandler = p => page;
            var done = new ManualResetEventSlim();
            task.StateChanged += (s, state) =>
            {
                if (state == PrintTaskState.Completed || state == PrintTaskState.Fault) done.Set();
            };
            printer.Do(task);
            Assert.True(done.Wait(60000), "the task did not end");
            Assert.Equal(PrintTaskState.Completed, task.State);
        }
    }
}
