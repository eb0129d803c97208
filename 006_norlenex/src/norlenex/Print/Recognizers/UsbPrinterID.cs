/*
 * Holds the values a recognizer matches on for one USB device: vendor and product ID, device path,
 * reported model name, and MsType.
 */
namespace norlenex.Print.Recognizers
{
    public class UsbPrinterID
    {
        public string PID { get; set; }

        public string VID { get; set; }

        public string VPath { get; set; }

        public string Name { get; set; }

        public int MsType { get; set; }

    }
}
