/*
 * Identifies USB printers by the name they report and maps that name to a printer class. The
 * constructor registers supported names, uppercased, along with a list of names to ignore.
 * GetPrinter queries the device name with repeated retries, rejects ignored names and creates the
 * matching class through reflection with the device path. Name lookup tries an exact key first and
 * then a substring match in either direction.
 */
using Print.Printers;
using Print.Printers.Categorys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using USB;

namespace Print.Recognizers
{
    public class EscPrinterRecognizer : UsbPrinterRecognizerBase
    {
        /// <summary>
        /// Names for which GetPrinter returns null; entries are kept uppercase because the check
        /// uppercases only the reported name.
        /// </summary>
        protected List<string> _ignoredPrinters = new List<string>();

        public EscPrinterRecognizer()
        {
            AddSupportedPrinter("0483", "5720");
            _ignoredPrinters.Add("P800");
            _ignoredPrinters.Add("P900");
            _ignoredPrinters.Add("PT1010");
            _ignoredPrinters.Add("PT1020");
            // Several names may map to one type; Register keeps the first type for each uppercased
            // name.
            Register("Q20P", typeof(PT20Pro));
            Register("PT20P", typeof(PT20Pro));
            Register("PT26P", typeof(PT26Pro));
            Register("PT20", typeof(PT20));
            Register("Q20", typeof(PT20));
            Register("Q21", typeof(PT20));
            Register("PT26", typeof(PT26));
            Register("C64DC", typeof(C64DC));
            Register("C-64dc", typeof(C64DC));
            Register("PT-65DC", typeof(PT65DC));
            Register("PT-66DC", typeof(PT66DC));
            Register("TE37", typeof(PT66DC));
            Register("norlenex-hd61-h", typeof(NORLENEX_HD61_H));
            Register("pt-60dc", typeof(PT60DC));
            Register("pt-63dc", typeof(PT63DC));
            Register("pt-67dc", typeof(PT67DC));
            Register("pt-68dc", typeof(PT68DC));
            Register("pt-69dc", typeof(PT69DC));
            Register("c51dc", typeof(C51DC));
            Register("c52dc", typeof(C52DC));
            Register("c56dc", typeof(C56DC));
            Register("PT-55DC", typeof(PT55DC));
            Register("PT-51DC", typeof(PT51DC));
            Register("PT-50DC", typeof(PT50DC));
            Register("sp-60", typeof(SP60));
            Register("PT-82DC", typeof(PT82DC));
            Register("kr80", typeof(KR80));
            Register("pt-112dc", typeof(PT112DC));
            Register("pt-128dc", typeof(PT112DC));
            Register("pt-29eu", typeof(PT_29EU));
            Register("pt29eu", typeof(PT_29EU));
            Register("xc300", typeof(PT_29EU));
            Register("P25", typeof(PT_29EU));
            Register("T30", typeof(PT_29EU));
            Register("pt30", typeof(PT30));
        }

        /// <summary>
        /// A reported name must match a registered key exactly, ignoring case, before the base
        /// check runs; a blank name goes straight to the base check. GetPrinterType is looser and
        /// also accepts substring matches.
        /// </summary>
        public override bool CanRecognize(UsbPrinterID printerID)
        {
            if (!string.IsNullOrWhiteSpace(printerID.Name))
            {
                if (!_printerTypes.ContainsKey(printerID.Name.ToUpper()))
                    return false;
            }
            return base.CanRecognize(printerID);
        }

        /// <summary>
        /// Creates the printer through its constructor that takes the device path, and sets its
        /// Name to the reported name when there is one. Returns null when no type matches.
        /// </summary>
        protected USBPrinter GetPrinterByNameOrPath(string name, string vpath)
        {
            USBPrinter printer = null;
            Type printerType = GetPrinterType(new UsbPrinterID()
            {
                Name = name,
                VPath = vpath
            });
            if (printerType != null)
            {
                printer = (USBPrinter)Activator.CreateInstance(printerType, vpath);
            }
            if (printer != null && !string.IsNullOrEmpty(name))
            {
                printer.Name = name;
            }
            return printer;
        }

        /// <summary>
        /// Makes up to 10 attempts, each calling TryGetName with its own retries, until a name maps
        /// to a type; an ignored name ends the search with null. A blank name, or one with no
        /// registered type, just uses up an attempt.
        /// </summary>
        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            IUsbDevice device = Print.Printers.Categorys.USBPrinter.GetUsbDevice(printerID.VPath);
            USBPrinter printer = null;
            int recTimes = 10;
            int index = 0;
            while (printer == null && index < recTimes)
            {
                string name = TryGetName(device);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    if (IsToBeIgnore(name))
                        return null;
                    printer = GetPrinterByNameOrPath(name, printerID.VPath);
                }
                index++;
            }
            // For a PT20Pro, the cached device for this path is removed and closed after
            // identification.
            if (printer != null && printer is PT20Pro)
            {
                Print.Printers.Categorys.USBPrinter.RemoveCache(printerID.VPath);
                device.Close();
            }
            return printer;
        }

        protected bool IsToBeIgnore(string printerName)
        {
            // The list holds uppercase names, so the reported name is uppercased before the exact
            // comparison.
            return _ignoredPrinters.Exists(name => name == printerName.ToUpper());
        }

        /// <summary>
        /// Asks for the name in up to 10 rounds: a plain query, then after 1 s an RFID-style query,
        /// then the device is cleared, closed, reopened and queried again with an initialize
        /// command first. Returns an empty string if every round fails.
        /// </summary>
        protected string TryGetName(IUsbDevice device)
        {
            string name = GetName(device);
            int cnt = 10;
            int idx = 0;
            while (idx < cnt)
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                    name = GetRFIDPrinterName(device);
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        return name;
                    }
                }
                device.ClearReadChannel();
                device.Close();
                System.Threading.Thread.Sleep(100);
                device.Open();
                System.Threading.Thread.Sleep(1000);
                name = GetName(device, true);
                idx++;
            }
            return string.Empty;
        }

        protected string GetRFIDPrinterName(IUsbDevice device)
        {
            if (RFIDPrinter.IsRFIDPrinter(device))
            {
                string name = RFIDPrinter.GetPrinterName(device);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    name = name.ToUpper().Trim('\0');
                    return name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the reply is an RFID package; TryGetName treats that like a blank name
        /// and follows with the RFID query.
        /// </summary>
        protected string GetName(IUsbDevice device, bool initialize = false)
        {
            device.ClearReadChannel();
            if (initialize)
            {
                device.WriteAndRead(PrintCmdBytes.InitializeCmd, 2000);
            }
            var data = device.WriteAndRead(PrintCmdBytes.GetNameCmd, 2000);
            if (RFIDPrinter.IsRFIDPackage(data))
                return null;
            if (data != null && data.Length > 0)
            {
                // A reply not ending in 0 may be cut off, so the name is read again; the second
                // reply is used if it ends in 0 or matches the first exactly, otherwise the name
                // is empty.
                if (data.Last() != 0)
                {
                    //跨包处理数据
                    byte[] data1 = data;
                    data = device.WriteAndRead(PrintCmdBytes.GetNameCmd, 2000);
                    if (data == null || data.Length == 0 || (!IsEquals(data1, data) && data.Last() != 0))
                    {
                        return string.Empty;
                    }
                }
                string name = Encoding.Default.GetString(data);
                // Underscores are removed and the text is cut at the first NUL after trimming, so
                // a reply PT_20P followed by NULs becomes PT20P; names shorter than 2 characters
                // are rejected.
                name = name.Replace("_", "").Trim().Trim('\0').Split('\0').First();
                if (name.Length >= 2)
                {
                    return name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// True only for two non-null arrays of equal length and content.
        /// </summary>
        private bool IsEquals(byte[] data1, byte[] data2)
        {
            if (data1 != null && data2 != null && data1.Length == data2.Length)
            {
                for (int i = 0; i < data1.Length; i++)
                {
                    if (data1[i] != data2[i])
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keys are stored uppercase, so every lookup uppercases the name too.
        /// </summary>
        private Dictionary<string, Type> _printerTypes = new Dictionary<string, Type>();
        /// <summary>
        /// The first registration of a name wins; later ones are ignored.
        /// </summary>
        public void Register(string printerName, Type printerType)
        {
            if (!_printerTypes.ContainsKey(printerName.ToUpper()))
                _printerTypes[printerName.ToUpper()] = printerType;
        }

        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            if (printerID == null || string.IsNullOrWhiteSpace(printerID.Name))
                return null;
            string name = printerID.Name.ToUpper();
            Type type = null;
            if (_printerTypes.ContainsKey(name))
            {
                type = _printerTypes[name];
            }
            else
            {
                // Substring matching in either direction can hit several keys; PT20PRO contains
                // both PT20P and PT20, and whichever the dictionary enumerates first wins.
                foreach (var pair in _printerTypes)
                {
                    if (name.Contains(pair.Key) || pair.Key.Contains(name))
                    {
                        type = pair.Value;
                        break;
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// Adds the VID and PID only when the id is valid and not already recognized; a non-blank
        /// name is registered either way.
        /// </summary>
        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            if (!CanRecognize(printerID) && IsValidPrinterId(printerID))
            {
                AddSupportedPrinter(printerID.VID, printerID.PID);
            }
            if (!string.IsNullOrWhiteSpace(printerID.Name))
            {
                Register(printerID.Name, printerType);
            }
        }
    }
}
