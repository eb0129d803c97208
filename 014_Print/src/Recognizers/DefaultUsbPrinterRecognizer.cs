/*
 * Maps USB vendor and product ID pairs to printer classes and builds a printer object for a
 * recognized device. The constructor registers a fixed table. Each registration records the pair
 * in the base class's supported list and stores the type under a "VID_PID" key, for example
 * "0483_5A19". GetPrinter looks up that key, creates the printer by passing the device path to its
 * constructor, and then applies an optional display name stored under the same key.
 */
using System;
using System.Collections.Generic;
using Print.Printers;
using Print.Printers.Categorys;
using Print.Printers.IPRT;

namespace Print.Recognizers
{
    /// <summary>
    /// 默认USB打印机识别器
    /// 不依赖于USB设备日志，一般用于Windows下打印机的识别
    /// </summary>
    public class DefaultUsbPrinterRecognizer : UsbPrinterRecognizerBase
    {
        /// <summary>
        /// key：VID_PID
        /// </summary>
        protected Dictionary<string, Type> _printerTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Optional display names under the same "VID_PID" key. GetPrinter ignores an empty or
        /// whitespace name.
        /// </summary>
        protected Dictionary<string, string> _printerNames = new Dictionary<string, string>();

        public DefaultUsbPrinterRecognizer()
        {
            Regiester("0483", "5A19", typeof(PT80DC));
            Regiester("09C5", "0588", typeof(IP801));
            Regiester("2D84", "7629", typeof(JMD453));
            Regiester("195F", "0001", typeof(T3200));
            Regiester("195F", "0002", typeof(T3210));

            Regiester("0483", "5054", typeof(PT3100P));
            Regiester("28E9", "028D", typeof(PT210E));

            Regiester("0483", "5730", typeof(Print.Printers.PT_36EU));
            Regiester("0483", "5732", typeof(Print.Printers.T3300));
        }

        /// <summary>
        /// Registering a pair again replaces its stored type. The base list still gains another
        /// entry, because AddSupportedPrinter does not check for duplicates.
        /// </summary>
        public void Regiester(string vid, string pid, Type printerType)
        {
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
            Type printerType = GetPrinterType(printerID);
            if(printerType != null)
            {
                // The registered type needs a public constructor that takes the path string;
                // without one, Activator.CreateInstance throws.
                USBPrinter printer = (USBPrinter)Activator.CreateInstance(printerType, printerID.VPath);

                string key = printerID.VID + "_" + printerID.PID;
                if (_printerNames.ContainsKey(key))
                {
                    string newName = _printerNames[key];
                    if (!string.IsNullOrWhiteSpace(newName))
                    {
                        printer.Name = newName;
                    }
                }
                return printer;
            }
            return null;
        }

        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            string key = printerID.VID + "_" + printerID.PID;
            if (_printerTypes.ContainsKey(key))
            {
                return _printerTypes[key];
            }
            return null;
        }

        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            // Passes the ID's Name as the display name, so a null or blank Name leaves the created
            // printer's Name unchanged.
            Regiester(printerID.VID, printerID.PID, printerType, printerID.Name);
        }
    }
}
