// Stand-in for a network label printer (the TF980S on the network, which can't be had here); not
// a printer emulation. It listens on 127.0.0.1, appends every byte it receives to a file and
// answers the printers' status and name queries with the USB stand-in's device
// (stubs/LibUsbDotNet StandInPrinter), whose settings are this process's.
// Arguments: --Port=N (default 9020, the editor's NetPrinterPort; 0 takes a free port),
//            --File=PATH (default netprinter.bin), --Name=NAME (answer to a name query, default TF980S).
// It prints "Port=N" once it listens.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LibUsbDotNet;

namespace NetPrinter
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = args.Select(a => a.TrimStart('-').Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty, StringComparer.OrdinalIgnoreCase);
            string Setting(string key, string fallback) => settings.TryGetValue(key, out var value) ? value : fallback;
            // The USB stand-in presents its device only with ids set: the TF980S's (its TF980S_Net record).
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_VID", "0483");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_PID", "5720");
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_FILE", Setting("File", "netprinter.bin"));
            Environment.SetEnvironmentVariable("NORLENEX_STUB_USB_NAME", Setting("Name", "TF980S"));

            var listener = new TcpListener(IPAddress.Loopback, int.Parse(Setting("Port", "9020")));
            listener.Start();
            Console.WriteLine($"Port={((IPEndPoint)listener.LocalEndpoint).Port}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Each read goes to the device as one transfer; its answer, if any, goes back.</summary>
        private static void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new byte[65536];
                try
                {
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        StandInPrinter.Current.Receive(buffer, 0, count);
                        int length = StandInPrinter.Current.Send(buffer, 0);
                        stream.Write(buffer, 0, length);
                    }
                }
                catch (System.IO.IOException)
                {
                    // The client dropped the connection.
                }
            }
        }
    }
}
