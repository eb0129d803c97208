using norlenex.Print;
using norlenex.Print.Printers;
using norlenex.Print.Recognizers;
using Xunit;

namespace norlenex.Tests.Print
{
    [Collection("USB stand-in")]
    public class PrinterRecognitionTests
    {
        /// <summary>
        /// The model a device's reported name or ids lead to: exact name, a name with a suffix
        /// after "_", a tube printer by VID, PID and name, a printer by VID and PID alone.
        /// </summary>
        [Fact]
        public void ReportedNamesAndIdsLeadToTheirModels()
        {
            var esc = new EscPrinterRecognizer();
            Assert.Equal(typeof(PT50DC), esc.GetPrinterType(new UsbPrinterID { Name = "PT-50DC" }));
            Assert.Equal(typeof(PT112DC), esc.GetPrinterType(new UsbPrinterID { Name = "T-100EU" }));
            Assert.Equal(typeof(PT66DC), esc.GetPrinterType(new UsbPrinterID { Name = "PT-66DC_01" }));
            // A tube printer's name is left to the tube recognizer, which also needs the ids.
            Assert.False(esc.CanRecognize(new UsbPrinterID { VID = "0483", PID = "5720", Name = "P900" }));
            var tube = new TubePrinterRecognizer();
            Assert.Equal(typeof(HalfCutAutoPT1010), tube.GetPrinterType(new UsbPrinterID { VID = "0483", PID = "5736", Name = "RN-2000" }));
            Assert.Null(tube.GetPrinterType(new UsbPrinterID { VID = "0483", PID = "5720", Name = "MAXTUBE V" }));
            var byIds = new DefaultUsbPrinterRecognizer();
            Assert.Equal(typeof(PT210E), byIds.GetPrinterType(new UsbPrinterID { VID = "28e9", PID = "028d" }));
        }

        /// <summary>
        /// The base type a listed printer's agreement type names: VID, PID and name together
        /// first, then the name, then a name that contains a known one (or is contained in it).
        /// </summary>
        [Fact]
        public void ListedPrintersFindTheirBaseType()
        {
            var manager = new PrinterManager();
            var id = new UsbPrinterID { VID = "0483", PID = "5720" };
            Assert.Equal("T32Series", manager.GetBasePrinterID(id, "T3210").Name);
            Assert.Equal("PT-80DC", manager.GetBasePrinterID(id, "PT-80DC-W").Name);
            Assert.Equal("5741", manager.GetBasePrinterID(new UsbPrinterID { VID = "0483", PID = "5741" }, "PT-66DC").PID);
            Assert.Null(manager.GetBasePrinterID(id, "ZZ9"));
        }

        /// <summary>
        /// A printer stays in the manager's list while others are added and removed on another
        /// thread (the list came back empty when a change met the listing).
        /// </summary>
        [Fact]
        public void ListedPrintersStayWhileOthersComeAndGo()
        {
            var manager = new PrinterManager();
            var printer = new PT210E("28e9", "028d");
            PrinterManager.AddUsbDevice("stays", printer);
            bool stop = false;
            var churn = new System.Threading.Thread(() =>
            {
                for (int i = 0; !System.Threading.Volatile.Read(ref stop); i++)
                {
                    PrinterManager.AddUsbDevice("comes" + i % 64, printer);
                    PrinterManager.RemoveUsbDevice("comes" + (i + 32) % 64);
                }
            });
            churn.Start();
            try
            {
                for (int i = 0; i < 5000; i++)
                {
                    Assert.Contains(printer, manager.GetPrinters());
                }
            }
            finally
            {
                System.Threading.Volatile.Write(ref stop, true);
                churn.Join();
                for (int i = 0; i < 64; i++) PrinterManager.RemoveUsbDevice("comes" + i);
                PrinterManager.RemoveUsbDevice("stays");
            }
        }
    }
}
