/*
 * Describes the T6000AC wide printer on the GarviMexPrinter base, opened through a PTUsbDevice on
 * its VPath, with a 550 mm width, centred printing and 8 pixels per mm. Sending joins all packets
 * into one buffer and writes it with a 60 s timeout, and each finished print task is followed by a
 * 5 s pause.
 */
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using norlenex.USB;

namespace norlenex.Print.Printers
{
    public class T6000AC : GarviMexPrinter
    {
        public T6000AC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override IUsbDevice CreateUsbDevice()
        {
            return new PTUsbDevice(VPath);
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            DefaultName = "T6000AC";
            MaxPrintWidth = 550;
            this.PrintPosition = PrintPosition.Center;
            SeriesType = PrinterSeriesType.WidePrinterSeries;
            PixelCountPerMM = 8;
        }

        /// <summary>
        /// A false result from Write is reported as Offlined; no reply is read.
        /// </summary>
        protected override PrinterError Send(byte[] data)
        {
            if (UsbDevice.Write(data, 60000))
            {
                return PrinterError.NoError;
            }
            return PrinterError.Offlined;
        }

        protected override PrinterError Send(List<byte[]> packages)
        {
            List<byte> totalData = new List<byte>();
            foreach (var item in packages)
            {
                totalData.AddRange(item);
            }
            return Send(totalData.ToArray());
        }

        protected override void OnPrintTaskCompleted(PrintTask printTask)
        {
            base.OnPrintTaskCompleted(printTask);
            // Runs after the base completion handling and blocks the calling thread.
            Thread.Sleep(5000);
        }
    }
}
