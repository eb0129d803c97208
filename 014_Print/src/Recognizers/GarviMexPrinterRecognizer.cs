/*
 * Recognizes printers behind one fixed USB vendor/product pair and tells the models apart by a
 * numeric model code rather than by ID. The constructor adds that single pair to the base list and
 * maps codes to printer classes. GetPrinter opens the device, asks it for its code, and creates
 * the mapped class from the VID and PID. When the device reports no code, it falls back to
 * T6000AC. CanRecognize rejects an ID whose code is set but unmapped, and otherwise falls back to
 * the base pair check.
 */
using System;
using System.Collections.Generic;
using norlenex.Print.Printers;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Printers.MS;
using norlenex.USB;

namespace norlenex.Print.Recognizers
{
    public class GarviMexPrinterRecognizer : UsbPrinterRecognizerBase
    {
        protected Dictionary<int, Type> _printerTypes = new Dictionary<int, Type>();

        protected Dictionary<int, string> _printerNames = new Dictionary<int, string>();

        public GarviMexPrinterRecognizer()
        {
            AddSupportedPrinter("0519", "2013");

            // Codes 6 and 22 both map to T320Plus.
            Register(6,typeof(T320Plus));
            Register(19, typeof(PTM_300HC));
            Register(20, typeof(T320Pro));
            Register(22, typeof(T320Plus));
        }

        public void Register(int msType, Type printerType)
        {
            _printerTypes[msType] = printerType;
        }

        public void Register(int msType, Type printerType, string printerName)
        {
            Register(msType, printerType);
            _printerNames[msType] = printerName;
        }

        public override bool CanRecognize(UsbPrinterID printerID)
        {
            // A code of 0 means no model code is known, so only positive codes that are not
            // registered are rejected here.
            if (printerID.MsType > 0 && !_printerTypes.ContainsKey(printerID.MsType))
            {
                return false;
            }
            return base.CanRecognize(printerID);
        }

        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            string vPath = printerID.VPath;
            IUsbDevice device = USBPrinter.GetUsbDevice(printerID.VID, printerID.PID);
            int? msType = GarviMexPrinter.GetPrinterType(device, 10);
            USBPrinter printer = null;
            // A code the device reports but that has no mapping leaves printer null. Only a
            // missing code leads to T6000AC.
            if (msType != null)
            {
                if (_printerTypes.ContainsKey(msType.Value))
                {
                    Type printerType = _printerTypes[msType.Value];
                    // These classes are built from the VID and PID, not from the device path as in
                    // the default recognizer.
                    printer = (USBPrinter)Activator.CreateInstance(printerType, printerID.VID, printerID.PID);
                    if (_printerNames.ContainsKey(msType.Value))
                    {
                        printer.Name = _printerNames[msType.Value];
                    }
                }
            }
            else
            {
                printer = new T6000AC(printerID.VID, printerID.PID);
            }
            return printer;
        }

        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            if (_printerTypes.ContainsKey(printerID.MsType))
            {
                return _printerTypes[printerID.MsType];
            }
            return null;
        }

        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            // Adds the pair only when it is not already recognized and the ID looks valid. The
            // code is then mapped to the type even when the pair was skipped.
            if (!CanRecognize(printerID) && IsValidPrinterId(printerID))
            {
                AddSupportedPrinter(printerID.VID, printerID.PID);
            }
            Register(printerID.MsType, printerType, printerID.Name);
        }

        public override void CancelGetPrintName()
        {
        }
    }
}
