/*
 * Recognizes printers that share one USB vendor/product pair and are told apart by a model number
 * read from the device. The base supported list holds only that shared pair, and the model classes
 * are kept in dictionaries keyed by model number. GetPrinter opens the device, reads the model
 * number through GarviMexPrinter.GetPrinterType and creates the registered class. When no model
 * number comes back it falls back to T6000AC. A model number with no registered class yields null.
 */
using System;
using System.Collections.Generic;
using Print.Printers;
using Print.Printers.Categorys;
using Print.Printers.MS;
using USB;

namespace Print.Recognizers
{
    public class GarviMexPrinterRecognizer : UsbPrinterRecognizerBase
    {
        protected Dictionary<int, Type> _printerTypes = new Dictionary<int, Type>();
        protected Dictionary<int, string> _printerNames = new Dictionary<int, string>();

        public GarviMexPrinterRecognizer()
        {
            // The single VID/PID pair that all models share; models 6 and 22 map to the same
            // class.
            AddSupportedPrinter("0519", "2013");
            Register(6, typeof(T320Plus));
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
            // A positive MsType that is not registered is refused even when VID/PID match; zero
            // (unset) falls through to the plain VID/PID check.
            if (printerID.MsType > 0 && !_printerTypes.ContainsKey(printerID.MsType))
            {
                return false;
            }
            return base.CanRecognize(printerID);
        }

        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            var vpath = printerID.VPath;
            var device = USBPrinter.GetUsbDevice(vpath);
            // The model comes from the device itself, not from printerID.MsType.
            var msType = GarviMexPrinter.GetPrinterType(device, 10);
            USBPrinter printer = null;
            if (msType != null)
            {
                if (_printerTypes.ContainsKey(msType.Value))
                {
                    var type = _printerTypes[msType.Value];
                    printer = (USBPrinter)Activator.CreateInstance(type, printerID.VPath);

                    if (_printerNames.ContainsKey(msType.Value))
                    {
                        // Only entries added through the three-argument Register carry a name; the
                        // built-in models keep whatever Name their constructor gives.
                        printer.Name = _printerNames[msType.Value];
                    }
                }
            }
            else
            {
                // A missing model number selects T6000AC, so this branch never returns null.
                printer = new T6000AC(vpath);
            }
            return printer;
        }

        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            // Uses MsType from the ID, not from the device, so an ID with MsType 0 finds a type
            // only if 0 was registered.
            if (_printerTypes.ContainsKey(printerID.MsType))
            {
                return _printerTypes[printerID.MsType];
            }
            return null;
        }

        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            //如果已有对应的设备，则增加类型即可,不用增加ID
            if (!CanRecognize(printerID) && IsValidPrinterId(printerID))
            {
                // Adds the VID/PID only when it is not already recognized and passes
                // IsValidPrinterId.
                AddSupportedPrinter(printerID.VID, printerID.PID);
            }
            // Runs even when the ID was skipped above, and overwrites any existing entry for that
            // model number.
            Register(printerID.MsType, printerType, printerID.Name);
        }

        public override void CancelGetPrintName()
        {

        }
    }
}
