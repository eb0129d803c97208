/*
 * Maps a USB vendor/product ID pair directly to a printer class. The constructor registers the
 * built-in pairs. Regiester adds each pair to the base class's supported list and stores the type
 * under the key "VID_PID", optionally with a display name. GetPrinter looks up that type, creates
 * it with the device path as the only constructor argument, and replaces its Name when a non-blank
 * name was registered for the pair.
 */
using Print.Printers;
using Print.Printers.Categorys;
using System;
using System.Collections.Generic;
using USB;

namespace Print.Recognizers
{
    public class DefaultUsbPrinterRecognizer : UsbPrinterRecognizerBase
    {
        /// <summary>
        /// Both maps are keyed by VID + "_" + PID exactly as given; no case folding is done, so
        /// "5a19" and "5A19" are different keys.
        /// </summary>
        protected Dictionary<string, Type> _printerTypes = new Dictionary<string, Type>();
        protected Dictionary<string, string> _printerNames = new Dictionary<string, string>();

        public DefaultUsbPrinterRecognizer()
        {
            Regiester("0483", "5A19", typeof(PT80DC));
            Regiester("09C5", "0588", typeof(Printers.IPRT.IP801));
            Regiester("2D84", "7629", typeof(JMD453));
            Regiester("195F", "0001", typeof(T3200));
            Regiester("195F", "0002", typeof(T3210));
            Regiester("0483", "5054", typeof(PT3100P));
            Regiester("28E9", "028D", typeof(PT210E));
            Regiester("0483", "5730", typeof(PT_36EU));
            Regiester("0483", "5732", typeof(TU900N));
            Regiester("0483", "5737", typeof(KF3200));
        }

        public void Regiester(string vid, string pid, Type printerType)
        {
            // Every call appends to the base list even when the pair is already there, while the
            // type map overwrites the earlier entry, so the last registered type wins.
            AddSupportedPrinter(vid, pid);
            _printerTypes[vid + "_" + pid] = printerType;
        }
        public void Regiester(string vid, string pid, Type printerType, string printerName)
        {
            Regiester(vid, pid, printerType);
            _printerNames[vid + "_" + pid] = printerName;
        }

        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            var type = GetPrinterType(printerID);
            if (type != null)
            {
                // Each registered type needs a public constructor that takes the device path
                // string, or Activator throws.
                var printer=(USBPrinter)Activator.CreateInstance(type, printerID.VPath);
                //名前を取得する
                var key = printerID.VID + "_" + printerID.PID;
                if (_printerNames.ContainsKey(key))
                {
                    var printerName = _printerNames[key];
                    if (!string.IsNullOrWhiteSpace(printerName))
                    {
                        printer.Name = printerName;
                    }
                }
                return printer;
            }
            // Null means the pair has no registered type.
            return null;
        }

        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            var key = printerID.VID + "_" + printerID.PID;
            if (_printerTypes.ContainsKey(key))
            {
                return _printerTypes[key];
            }
            return null;
        }

        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            // Passes the ID's Name along; a blank name is stored but ignored by GetPrinter.
            Regiester(printerID.VID, printerID.PID, printerType, printerID.Name);
        }

        /// <summary>
        /// Nothing to cancel, because GetPrinter here does no name polling.
        /// </summary>
        public override void CancelGetPrintName()
        {

        }
    }
}
