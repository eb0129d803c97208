using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Elements;
using Norlenex.Templates;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Home;
using norlenex.Editor.Views.Home;
using norlenex.Print;
using norlenex.Print.Printers;
using norlenex.Print.Series;
using norlenex.Print.TubeMarking;
using norlenex.Tests.PrintViews;
using Xunit;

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
        /// On the Home page's printer view the USB printer is let go, the network chosen and an
        /// address given: where nothing listens the view shows the code's failure; the stand-in
        /// network printer (127.0.0.1, typed into the address fields) shows connected, named as a
        /// network printer, and becomes the tube labels' printer. A tube label printed through its
        /// print window then arrives there as the same commands the same model (P900) gets over
        /// USB, its status queries answered over the socket.
        /// </summary>
        [AvaloniaFact]
        public void ConnectsByAddress_AndPrintsATubeLabelAsOverUsb()
        {
            using var session = new PrintSession("0483", "5720", "P900");
            string series = ((int)PrinterSeriesType.TubeMarking).ToString();
            var info = new LabelInfo { Width = 30, Height = 9, SeriesID = series };
            var paragraph = new LabelInfo { Width = 30, Height = 9, SeriesID = series };
            paragraph.Elements.Add(new TextElement { Text = "NET-1", Width = 20, Height = 6, FontSize = 14 });
            info.Paragraphs.Add(paragraph);
            var label = new LabelViewModel(info);
            Assert.True(label.IsTubeMarkingSeries);
            // The label takes its series' model's consumable type and spec, as its window offers them.
            Assert.Contains(label.SelectedTubeConsumablesSpec, label.SelectedTubeConsumablesType.norlenexTubeConsumablesSpecList);
            Assert.Equal(PrintTaskState.Completed, session.Print(new TubeLabelPrintViewModel(label)).State);
            string overUsb = Convert.ToHexString(File.ReadAllBytes(session.Record));

            using var standIn = new NetPrinterStandIn();
            var home = new ConnectedPrinterViewModel();
            var view = new ConnectedPrinterView { DataContext = home };
            var window = new Window { Content = view };
            window.Show();
            home.DisConnectCommand.Execute(null);
            view.FindControl<RadioButton>("rbNetwork").IsChecked = true;
            Assert.Equal(CommunicationMode.NetworkCable, home.CommunicationMode);
            var shown = view.FindControl<Label>("TipLabel2");
            home.IpAddressViewModel.SetAddress("127.0.0.2");
            home.ManualConnectTCPCommand.Execute(null);
            PrintSession.Until(() => !home.IsShowLoading && "Connection failed".Equals(shown.Content), "no failure shown for 127.0.0.2");
            Assert.Equal(PrinterState.Error, home.CurrentPrintInfo.NetPrinterState);

            // The address typed into the emptied fields as a user types it: a key down, then its
            // text unless the key down was handled (the dot after 127, which moved on by itself,
            // stays in the second field).
            home.IpAddressViewModel.SetAddress("");
            view.GetVisualDescendants().OfType<TextBox>().First(b => b.Name == "Part1Box").Focus();
            foreach (char c in "127.0.0.1")
            {
                Dispatcher.UIThread.RunJobs();
                var focused = (Interactive)window.FocusManager.GetFocusedElement();
                var down = new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = c == '.' ? Key.OemPeriod : Key.D0 + (c - '0') };
                focused.RaiseEvent(down);
                if (!down.Handled) focused.RaiseEvent(new TextInputEventArgs { RoutedEvent = InputElement.TextInputEvent, Text = c.ToString() });
            }
            Assert.Equal("127.0.0.1", home.IpAddressViewModel.AddressText);
            home.ManualConnectTCPCommand.Execute(null);
            PrintSession.Until(() => !home.IsShowLoading && "Connected".Equals(shown.Content), "127.0.0.1 not shown connected");
            Assert.Equal(PrinterState.OnLine, home.CurrentPrintInfo.NetPrinterState);
            // Connected before any tube label is open, it is the tube labels' printer all the same.
            label.Open();
            var printer = AppViewModel.Instance.SelectedTubeMarkingPrinter;
            Assert.Same(printer, home.SelectedPrinter);
            // The view's printer box shows it.
            var box = view.GetVisualDescendants().OfType<ComboBox>().First();
            PrintSession.Until(() => box.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == printer.DisplayName), "the printer box does not show the printer");
            window.Close();
            Assert.IsType<P900>(printer);
            Assert.Equal("P900(Net)", printer.DisplayName);
            Assert.NotSame(session.Printer, printer);

            var progress = session.Print(new TubeLabelPrintViewModel(label));
            Assert.Same(printer, progress.PrintTask.SelectedPrinter);
            Assert.Equal(PrintTaskState.Completed, progress.State);
            // The stand-in records on its own: the last write may still be on its way.
            SpinWait.SpinUntil(() => new FileInfo(standIn.Record).Length * 2 >= overUsb.Length, 5000);
            // The TCP client's heartbeat (FF 16 AA) is the one thing a USB device does not get.
            Assert.Equal(overUsb, Convert.ToHexString(File.ReadAllBytes(standIn.Record)).Replace("FF16AA", ""));
        }

        /// <summary>
        /// The UDP client, listening (Start), sends without an address to the peer it heard from
        /// (it threw: only its receive thread kept the sender).
        /// </summary>
        [Fact]
        public void UdpClient_SendsToThePeerItHeard()
        {
            int port;
            using (var probe = new System.Net.Sockets.UdpClient(0)) port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
            var udp = new Norlenex.SocketCommunication.SimpleUDPClient(port.ToString());
            using var peer = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0));
            using var heard = new ManualResetEventSlim();
            udp.DataCallback += data => heard.Set();
            udp.Start();
            try
            {
                peer.Send(new byte[] { 1 }, 1, new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port));
                Assert.True(heard.Wait(5000), "nothing heard");
                udp.WriteAndReadData(new byte[] { 2, 3 }, false, 1000);
                peer.Client.ReceiveTimeout = 5000;
                System.Net.IPEndPoint from = null;
                Assert.Equal(new byte[] { 2, 3 }, peer.Receive(ref from));
            }
            finally
            {
                udp.Stop();
            }
        }
    }
}
