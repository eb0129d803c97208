/*
 * Matches USB printer IDs to printer types, creates the matching USBPrinter, and registers more
 * supported IDs by vid/pid or with an explicit type.
 */
using System;
using USB;
using Print.Printers.Categorys;

namespace Print.Recognizers
{
    public interface IUsbPrinterRecognizer
    {
        bool CanRecognize(UsbPrinterID printerID);
        Type GetPrinterType(UsbPrinterID printerID);
        USBPrinter GetPrinter(UsbPrinterID printerID);
        void AddSupportedPrinter(string vid, string pid);
        void AddSupportedPrinter(UsbPrinterID printerID, Type printerType);
    }
}
