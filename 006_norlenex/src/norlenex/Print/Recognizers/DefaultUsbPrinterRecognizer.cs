/*
 * Maps USB vendor and product ID pairs to printer classes and creates printer objects from them.
 * The constructor fills the map through Regiester, which passes each pair to the base class's
 * AddSupportedPrinter and stores the class under a "VID_PID" key. The four-argument overload also
 * stores a display name under that key. GetPrinter asks GetPrinterType for the class, instantiates
 * it with the two IDs and applies a stored name when it is not blank; it returns null for unknown
 * pairs.
 */
using norlenex.Print.Printers;
using norlenex.Print.Printers.IPRT;
using System;


namespace norlenex.Print.Recognizers
{
    public class DefaultUsbPrinterRecognizer : UsbPrinterRecognizerBase
    {
        /// <summary>
        /// Keys are "VID_PID" exactly as passed in, but GetPrinterType looks them up in upper case,
        /// so only pairs registered with upper-case hex letters can be found.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, Type> _printerTypes = new System.Collections.Generic.Dictionary<string, Type>();

        //记录搜索到设备是设备的属性
        protected System.Collections.Generic.Dictionary<string, string> _printerNames = new System.Collections.Generic.Dictionary<string, string>();

        public DefaultUsbPrinterRecognizer() : base()
        {
            Regiester("195F", "0001", typeof(PT2600));
            Regiester("195F", "0002", typeof(T3210));
            Regiester("0483", "5732", typeof(T3300));
            Regiester("0483", "5732", typeof(TU900N));
            // The models joined from 013/014, registered as 013's recognizer did.
            Regiester("0483", "5A19", typeof(PT80DC));
            Regiester("09C5", "0588", typeof(IP801));
            Regiester("0483", "5054", typeof(PT3100P));
            Regiester("28E9", "028D", typeof(PT210E));
            Regiester("0483", "5730", typeof(PT_36EU));
            Regiester("0483", "5737", typeof(KF3200));
        }

        public void Regiester(string vid, string pid, Type printerType)
        {

            AddSupportedPrinter(vid, pid);
            // This is an indexer assignment, so registering a pair a second time replaces its
            // earlier class without an error.
            _printerTypes[(vid + "_" + pid)] = printerType;
        }

        public void Regiester(string vid, string pid, Type printerType, string printerName)
        {
            Regiester(vid, pid, printerType);
            _printerNames[vid + "_" + pid] = printerName;

        }

        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            Type type = GetPrinterType(printerID);

            // The class needs a public constructor taking the VID and PID strings and must derive
            // from USBPrinter; otherwise creation or the cast throws.
            if (type != null)
            {
                //构造USBPrinter子类PT2600/T3210
                USBPrinter printer = (USBPrinter)Activator.CreateInstance(type, new object[] { printerID.VID, printerID.PID });

                // This key is not upper-cased, so the name lookup matches the IDs exactly as
                // given.
                string key = printerID.VID + "_" + printerID.PID;

                if (_printerNames.ContainsKey(key))
                {
                    string name = _printerNames[key];

                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        printer.Name = name;
                    }
                }

                return printer;
            }

            return null;
        }


        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            // For VID "195f" and PID "0001" the key becomes "195F_0001", which finds PT2600.
            string key = printerID.VID.ToUpper() + "_" + printerID.PID.ToUpper();

            if (_printerTypes.ContainsKey(key))
            {
                return _printerTypes[key];
            }

            return null;
        }

        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            Regiester(printerID.VID, printerID.PID, printerType, printerID.Name);
        }

        public override void CancelGetPrintName()
        {
        }
    }
}
