/*
 * Maps USB printer ids to printer classes: CanRecognize tests an id, GetPrinterType and GetPrinter
 * resolve it, AddSupportedPrinter registers an id by vid and pid or with a Type, and
 * GetSurportedDevices lists the registered ids.
 */
using System;
using System.Collections.Generic;

namespace norlenex.Print.Recognizers
{
    public interface IUsbPrinterRecognizer
    {
        bool CanRecognize(UsbPrinterID printerID);
        Type GetPrinterType(UsbPrinterID printerID);
        USBPrinter GetPrinter(UsbPrinterID printerID);
        public void AddSupportedPrinter(string vid, string pid);
        public void AddSupportedPrinter(UsbPrinterID printerID, Type printerType);
        List<UsbPrinterID> GetSurportedDevices();
        void CancelGetPrintName();
    }
}
