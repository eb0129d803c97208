using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using norlenex.Print;
using norlenex.Util;
using Xunit;
using IImage = norlenex.Util.IImage;

namespace norlenex.Tests.Print
{
    [Collection("USB stand-in")]
    public class UsbPrintTests
    {
        /// <summary>
        /// The stand-in USB printer 195F:0001 is found by PrinterManager, recognised as a PT2600
        /// (wide printer), asked for its state (&ER&) and sent one page: the wide printers' command
        /// stream with the page's rows, which decode back to the label's black square.
        /// </summary>
        [AvaloniaFact]
        public void PrintsOnePageToTheStandInWidePrinter()
        {
            string file = System.IO.Path.GetTempFileName();
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", "195F");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", "0001");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_FILE", file);
            try
            {
                var inserted = new ManualResetEventSlim();
                IPrinter printer = null;
                var manager = new PrinterManager();
                manager.PrinterInserted += (s, p) => { printer = p; inserted.Set(); };
                Assert.True(inserted.Wait(20000), "no printer inserted");
                Assert.Equal("PT2600", printer.Name);

                // A 10 x 5 mm label (80 x 40 dots) with a black 16 x 8 square at (8, 4).
                var canvas = new Canvas { Width = 80, Height = 40, Background = Brushes.White };
                var square = new Rectangle { Width = 16, Height = 8, Fill = Brushes.Black };
                Canvas.SetLeft(square, 8);
                Canvas.SetTop(square, 4);
                canvas.Children.Add(square);
                canvas.Measure(new Avalonia.Size(80, 40));
                canvas.Arrange(new Avalonia.Rect(0, 0, 80, 40));
                IImage page = new BigUIImage(canvas);

                var item = new PrintItem { Width = 10, Height = 5, Density = 6, Speed = 3, PagerGapType = PaperGapType.Black };
                PrintTask task = printer.CreatePrintTask(item, 1);
                task.GetPrintImageHandler = n => page;
                var done = new ManualResetEventSlim();
                task.StateChanged += (s, state) =>
                {
                    if (state == PrintTaskState.Completed || state == PrintTaskState.Fault) done.Set();
                };
                printer.Do(task);
                Assert.True(done.Wait(30000), "the task did not end");
                Assert.Equal(PrintTaskState.Completed, task.State);

                byte[] sent = File.ReadAllBytes(file);
                string text = Encoding.ASCII.GetString(sent);
                Assert.StartsWith("&ER&", text);
                // PT2600 centres the label on 200 mm paper: 1600 dots wide, the label from 760.
                string header = $"&WK&&DY&1&G40K1600&&WH{(int)PaperGapType.Black}&&H6&&S3&&YK&&KW&0&";
                int start = text.IndexOf(header, StringComparison.Ordinal);
                Assert.True(start > 0, "no page header");
                Assert.EndsWith("&YJ&&WJ&", text);
                var rows = DecodeRows(sent, start + header.Length, sent.Length - "&YJ&&WJ&".Length);
                Assert.Equal(40, rows.Count);
                for (int y = 0; y < 40; y++)
                {
                    for (int x = 0; x < 1600; x++)
                    {
                        bool black = (rows[y][x / 8] & (0x80 >> (x % 8))) != 0;
                        bool expected = x >= 768 && x < 784 && y >= 4 && y < 12;
                        Assert.True(expected == black, $"dot ({x}, {y})");
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", null);
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", null);
                USBPrinter.RemoveAllDeviceCache();
                File.Delete(file);
            }
        }

        /// <summary>
        /// Rows as the printer reads them: "&HA&n&" and n bytes (raw if n is the row's length,
        /// else run-length coded), "&KH&0&    r&" repeating the last row r times.
        /// </summary>
        private static List<byte[]> DecodeRows(byte[] data, int pos, int end)
        {
            var rows = new List<byte[]>();
            int rowLength = 200;
            while (pos < end)
            {
                string rest = Encoding.ASCII.GetString(data, pos, Math.Min(16, end - pos));
                var m = System.Text.RegularExpressions.Regex.Match(rest, @"^&(HA|KH)&(0&\s*)?(\d+)&");
                Assert.True(m.Success, $"unexpected bytes at {pos}");
                pos += m.Length;
                int n = int.Parse(m.Groups[3].Value);
                if (m.Groups[1].Value == "KH")
                {
                    for (int i = 0; i < n; i++) rows.Add(rows.Last());
                    continue;
                }
                var chunk = data.Skip(pos).Take(n).ToArray();
                pos += n;
                if (n == rowLength)
                {
                    rows.Add(chunk);
                    continue;
                }
                rows.Add(DecodeRunLength(chunk));
            }
            return rows;
        }

        /// <summary>
        /// A byte above 0xC0 repeats the next byte (its value - 0xC0) times; others stand alone.
        /// </summary>
        private static byte[] DecodeRunLength(byte[] data)
        {
            var row = new List<byte>();
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > 0xC0) row.AddRange(Enumerable.Repeat(data[++i], data[i - 1] - 0xC0));
                else row.Add(data[i]);
            }
            return row.ToArray();
        }

        /// <summary>
        /// Wide printers' run-length rows: runs of up to 63, single bytes above 192 marked with
        /// 0xC1, and a row that ends in a single byte keeps it.
        /// </summary>
        [Fact]
        public void RunLengthRowsDecodeToTheRow()
        {
            byte[] row = Enumerable.Repeat((byte)0, 70).Concat(new byte[] { 0xF0, 0x05, 0x05, 0xC8 }).ToArray();
            byte[] coded = WidePrinter.ToRleRowDataArray(row);
            Assert.Equal(new byte[] { 0xFF, 0x00, 0xC7, 0x00, 0xC1, 0xF0, 0xC2, 0x05, 0xC1, 0xC8 }, coded);
            Assert.Equal(row, DecodeRunLength(coded));
        }

        /// <summary>
        /// A PT-210E (a small-buffer ESC printer) sends an 8 x 4 mm label (64 x 32 dots) turned
        /// over: 32 rows of 8 bytes (they were 64 rows of 4, the sides swapped), and the label's
        /// top-left dot lands on the last row's last bit (it was shifted one column left).
        /// </summary>
        [Fact]
        public void PT210ESendsTheLabelTurnedOverDotForDot()
        {
            var printer = new norlenex.Print.Printers.PT210E("28e9", "028d");
            var item = new PrintItem { Width = 8, Height = 4, Image = new DotImage(64, 32, 0, 0) };
            List<byte[]> packages = printer.GetPrintDataList(item);
            var rows = packages.Skip(1).Take(packages.Count - 3).ToList();
            Assert.Equal(32, rows.Count);
            for (int y = 0; y < 32; y++)
            {
                Assert.Equal(new byte[] { 0x16, 8 }, rows[y].Take(2).ToArray());
                byte[] expected = new byte[8];
                if (y == 31) expected[7] = 0x01;
                Assert.Equal(expected, rows[y].Skip(2).ToArray());
            }
        }

        /// <summary>
        /// A PT-29EU that reports an error (out of paper) before the first copy ends the task as a
        /// fault and goes back to Idle (it stayed Printing: the task was never completed).
        /// </summary>
        [Fact]
        public void PT29EUNotReadyEndsTheTaskAndTheJob()
        {
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", "195F");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", "0003");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_ERROR", "04");
            try
            {
                var printer = new norlenex.Print.Printers.PT_29EU("195F", "0003");
                var task = printer.CreatePrintTask(new PrintItem { Width = 8, Height = 4 }, 1);
                task.GetPrintImageHandler = n => new DotImage(64, 32, 0, 0);
                printer.Do(task);
                var deadline = DateTime.Now.AddSeconds(10);
                while ((task.State != PrintTaskState.Fault || printer.State != PrinterState.Idle) && DateTime.Now < deadline)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(PrintTaskState.Fault, task.State);
                Assert.Equal(PrinterError.OutOfPaper, task.PrinterError);
                Assert.Equal(PrinterState.Idle, printer.State);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", null);
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", null);
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_ERROR", null);
                USBPrinter.RemoveAllDeviceCache();
            }
        }

        /// <summary>
        /// A TU900N that takes no data (switched off) ends its task as a fault (the fault was
        /// overwritten with Completed).
        /// </summary>
        [Fact]
        public void TU900NThatTakesNoDataEndsTheTaskAsAFault()
        {
            try
            {
                var printer = new norlenex.Print.Printers.TU900N("0483", "5732");
                var task = printer.CreatePrintTask(new PrintItem { Width = 8, Height = 4 }, 1);
                task.GetPrintImageHandler = n => new DotImage(64, 32, 0, 0);
                var faulted = new ManualResetEventSlim();
                task.StateChanged += (s, state) =>
                {
                    if (state == PrintTaskState.Fault) faulted.Set();
                };
                printer.Do(task);
                Assert.True(faulted.Wait(20000), "the task did not fail");
                Thread.Sleep(500);
                Assert.Equal(PrintTaskState.Fault, task.State);
                Assert.Equal(PrinterError.Offlined, task.PrinterError);
            }
            finally
            {
                USBPrinter.RemoveAllDeviceCache();
            }
        }

        /// <summary>A white image with one black dot.</summary>
        private sealed class DotImage(int width, int height, int dotX, int dotY) : IImage
        {
            public int Width => width;
            public int Height => height;
            public int OffsetX { get; set; }
            public int OffsetY { get; set; }
            public ImageDirection Direction { get; set; }
            public Color GetColor(int x, int y) => x == dotX && y == dotY ? Colors.Black : Colors.White;
            public void Dispose() { }
        }

        /// <summary>
        /// A write longer than one USB transfer (5000 bytes) reaches the printer whole and in order.
        /// </summary>
        [Fact]
        public void LongWritesReachThePrinterWhole()
        {
            string file = System.IO.Path.GetTempFileName();
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", "195F");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", "0002");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_FILE", file);
            try
            {
                byte[] data = Enumerable.Range(0, 12001).Select(i => (byte)(i * 7)).ToArray();
                var device = new norlenex.USB.SyncUsbDevice("195F", "0002");
                Assert.True(device.Write(data, 10000));
                device.Close(true, false);
                Assert.Equal(data, File.ReadAllBytes(file));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", null);
                Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", null);
                File.Delete(file);
            }
        }

        /// <summary>
        /// A device node that this user owns opens (it never did: the stream asked for asynchronous
        /// use of a descriptor opened without it) and stays readable and writable by its owner and
        /// group only (it was made writable by every user).
        /// </summary>
        [Fact]
        public void OpenedDeviceNodeStaysClosedToOtherUsers()
        {
            string node = System.IO.Path.GetTempFileName();
            var device = new norlenex.USB.LinuxUsbDevice();
            try
            {
                device.Open(node);
                Assert.True(device.IsOpen);
                Assert.Equal(UnixFileMode.None, File.GetUnixFileMode(node) & (UnixFileMode.OtherRead | UnixFileMode.OtherWrite));
            }
            finally
            {
                device.Dispose();
                File.Delete(node);
            }
        }
    }
}
