/*
 * Recognizes tube printers by keys built from VID, PID and model name, so the same model name maps
 * to different classes on different product IDs. GetPrinter repeats TryGetName, which queries the
 * name with GetNameCmd2 and reopens the device between attempts. GetPrinterByNameWithPath then
 * creates the printer, and the device opened during the name lookup is handed to it. The static
 * name lists let EscPrinterRecognizer skip these models. CancelGetPrintName stops the retry loops
 * through the volatile needContinue flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using norlenex.Print;
using norlenex.Print.Printers;
using norlenex.USB;
using norlenex.Util;

namespace norlenex.Print.Recognizers
{
    public class TubePrinterRecognizer:UsbPrinterRecognizerBase
    {
        /// <summary>
        /// Keys have the form "VID_PID_NAME", upper-cased by GetPrinterInfoKey.
        /// </summary>
        private Dictionary<string, Type> _printerTypes = new Dictionary<string, Type>();

        protected List<string> _ignoredPrinters = new List<string>();

        volatile bool needContinue = true;

        private object _syncRoot = new object();

        public TubePrinterRecognizer()
        {
            AddSupportedPrinter("0483", "5720");
            AddSupportedPrinter("0483", "5734");
            AddSupportedPrinter("0483", "5731");
            AddSupportedPrinter("0483", "5736");

            // The tube printers joined from 013, registered as 013's recognizer did.
            Register("0483", "5720", "P800", typeof(P800));
            Register("0483", "5720", "PT1010", typeof(PT1010));
            Register("0483", "5720", "SPT2022", typeof(PT1010));
            Register("0483", "5720", "PC2600", typeof(PT1010));
            Register("0483", "5720", "DR700", typeof(DR700));
            Register("0483", "5720", "P900", typeof(P900));
            Register("0483", "5720", "PT1020", typeof(PT1020));
            Register("0483", "5720", "P995CH", typeof(P995CH));
            Register("0483", "5720", "M780", typeof(M780));
            Register("0483", "5720", "M790", typeof(M790));
            Register("0483", "5720", "P990", typeof(P990));
            // The same model names under PID 5734 map to OffsetOptimize classes, under 5731 to
            // MachineryOffsetOptimize classes, and under 5736 to HalfCutAuto classes.
            Register("0483", "5734", "P800", typeof(OffsetOptimizeP800));
            Register("0483", "5734", "PT1010", typeof(OffsetOptimizePT1010));
            Register("0483", "5734", "SPT2022", typeof(OffsetOptimizePT1010));
            Register("0483", "5734", "PC2600", typeof(OffsetOptimizePT1010));
            Register("0483", "5734", "DR700", typeof(OffsetOptimizeDR700));
            Register("0483", "5731", "P800", typeof(MachineryOffsetOptimizeP800));
            Register("0483", "5731", "PT1010", typeof(MachineryOffsetOptimizePT1010));
            Register("0483", "5731", "SPT2022", typeof(MachineryOffsetOptimizePT1010));
            Register("0483", "5731", "PC2600", typeof(MachineryOffsetOptimizePT1010));
            Register("0483", "5731", "DR700", typeof(MachineryOffsetOptimizeDR700));
            Register("0483", "5736", "P800", typeof(HalfCutAutoP800));
            Register("0483", "5736", "PT1010", typeof(HalfCutAutoPT1010));
            Register("0483", "5736", "SPT2022", typeof(HalfCutAutoPT1010));
            Register("0483", "5736", "PC2600", typeof(HalfCutAutoPT1010));
            Register("0483", "5736", "DR700", typeof(HalfCutAutoDR700));
            Register("0483", "5736", "MAXTUBE V", typeof(MaxTubeV));
            Register("0483", "5736", "RN-2000", typeof(HalfCutAutoPT1010));
            Register("0483", "5736", "SF1010", typeof(HalfCutAutoP800));
        }

        /// <summary>
        /// Example: ("0483", "5736", "MaxTube V") gives "0483_5736_MAXTUBE V".
        /// </summary>
        public static string GetPrinterInfoKey(string vid, string pid, string printerName)
        {
            return $"{vid}_{pid}_{printerName}".ToUpper();
        }

        public static string GetPrinterInfoKey(UsbPrinterID usbPrinterID)
        {
            return $"{usbPrinterID.VID}_{usbPrinterID.PID}_{usbPrinterID.Name}".ToUpper();
        }

        /// <summary>
        /// Blank parts are ignored, and the first type registered for a key is kept.
        /// </summary>
        public void Register(string vid,string pid, string printerName, Type printerType)
        {
            if (string.IsNullOrWhiteSpace(vid) || string.IsNullOrWhiteSpace(pid) || string.IsNullOrWhiteSpace(printerName))
            {
                return;
            }

            var key = GetPrinterInfoKey(vid, pid, printerName);
            if (!this._printerTypes.ContainsKey(key))
            {
                this._printerTypes[key] = printerType;
            }
        }

        /// <summary>
        /// Requires a VID and PID. It accepts a full key match, otherwise it falls back to the
        /// VID/PID list; an ID with no name still passes on VID/PID alone.
        /// </summary>
        public override bool CanRecognize(UsbPrinterID printerID)
        {
            if (printerID == null || string.IsNullOrWhiteSpace(printerID.VID) || string.IsNullOrWhiteSpace(printerID.PID))
            {
                return false;
            }
            var key = GetPrinterInfoKey(printerID);
            if (this._printerTypes.ContainsKey(key))
            {
                return true;
            }

            return base.CanRecognize(printerID);
        }

        /// <summary>
        /// 添加打印机类型信息
        /// </summary>
        /// <param name="printerID"></param>
        /// <param name="printerType"></param>
        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            // Adds the VID/PID only when the ID is new and valid, then registers the full key if
            // name, VID and PID are all present.
            if (printerID == null || printerType == null)
            {
                return;
            }

            if (!CanRecognize(printerID)&&IsValidPrinterId(printerID))
            {
                AddSupportedPrinter(printerID.VID, printerID.PID);
            }
            if (!string.IsNullOrWhiteSpace(printerID.Name) && !string.IsNullOrWhiteSpace(printerID.VID) && !string.IsNullOrWhiteSpace(printerID.PID))
            {
                Register(printerID.VID,printerID.PID,printerID.Name, printerType);
            }
        }

        /// <summary>
        /// 获取打印机类型
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            // Exact key lookup only, with no prefix or substring matching, so the reported name
            // must equal a registered name apart from case.
            if (printerID == null || string.IsNullOrWhiteSpace(printerID.Name)|| string.IsNullOrWhiteSpace(printerID.VID)|| string.IsNullOrWhiteSpace(printerID.PID))
            {
                return null;
            }

            var key = GetPrinterInfoKey(printerID);
            Type printerType = null;
            if (this._printerTypes.ContainsKey(key))
            {
                printerType = this._printerTypes[key];
            }
            return printerType;
        }

        /// <summary>
        /// Accepts only replies that end in a 0 byte. It removes every '_' and trims whitespace,
        /// but Trim() does not remove NUL characters, so they count toward the length limit of 4 to
        /// 19. Example: "P800\0" stays "P800\0", length 5, and is returned.
        /// </summary>
        protected string GetName(IUsbDevice device)
        {
            var responses = device.WriteAndRead(PrintCmdBytes.GetNameCmd2, 2000);
            if (responses != null && responses.Length != 0)
            {
                if (responses.Last() == 0)
                {
                    string name = Encoding.Default.GetString(responses);
                    if (name.ToLower().Contains("tf980s"))
                    {
                        return "TF980S";
                    }
                    name = name.Replace("_", "").Trim();
                    if (name.Length > 3 && name.Length < 20)
                    {
                        return name;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据设备尝试获取名称
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        protected string TryGetName(IUsbDevice device)
        {
            // Reopens the device with 100 ms pauses before the first query; returns null if the
            // open fails.
            device.Close(false, false);
            Thread.Sleep(100);
            var r = device.Open();
            Thread.Sleep(100);
            if (!r)
            {
                return null;
            }
            string name = GetName(device);

            // Up to 10 rounds of about 2.2 s of sleeps each, and GetPrinter may call this method
            // up to 10 times.
            var retryTimes = 10;
            for (var i = 0; i < retryTimes && needContinue; i++)
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // A name with at most one NUL is accepted and trimmed. Example: "P800\0"
                    // becomes "P800", while a name with two NULs is queried again.
                    if (name.Where(c => c == 0).Count() <= 1)
                    {
                        return name.Trim('\0');
                    }
                }

                Thread.Sleep(1000);
                device.ClearReadChannel();
                device.Close(false, false);
                Thread.Sleep(100);
                device.Open();
                Thread.Sleep(1000);
                name = GetName(device);
            }

            // Returned when the retries run out or the lookup is cancelled.
            return string.Empty;
        }

        /// <summary>
        /// 获取打印机
        /// </summary>
        /// <param name="name"></param>
        /// <param name="vpath"></param>
        /// <returns></returns>
        protected USBPrinter GetPrinterByNameWithPath(string name, UsbPrinterID deviceID)
        {
            // Combines the device's VID, PID and VPath with the reported name to build the lookup
            // key.
            USBPrinter printer = null;
            // VID and PID come from the device's ID (USBManager gives no VPath on Linux).
            var printerId = new UsbPrinterID() { VID = deviceID.VID, PID = deviceID.PID, VPath = deviceID.VPath };
            printerId.Name = name;
            var printerType = this.GetPrinterType(printerId);
            if (printerType != null)
            {
                // Every registered type needs a (vid, pid) constructor.
                printer = (USBPrinter)Activator.CreateInstance(printerType, printerId.VID, printerId.PID);
            }
            if (printer != null && !string.IsNullOrEmpty(name))
            {
                // Always takes the reported name and does not check EnabledDefaultName.
                printer.Name = name;
            }
            return printer;
        }

        protected bool IsToBeIgnore(string printerName)
        {
            return this._ignoredPrinters.Exists(name => name == printerName.ToUpper());
        }

        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            // Resets the flag so that an earlier cancel does not end this lookup.
            this.needContinue = true;
            var device = USBPrinter.GetUsbDevice(printerID.VID, printerID.PID);
            USBPrinter printer = null;
            var retryTimes = 10;
            var count = 0;

            while (printer == null && count < retryTimes && needContinue)
            {
                string name = TryGetName(device);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    if (IsToBeIgnore(name))
                    {
                        return null;
                    }
                    printer = GetPrinterByNameWithPath(name, printerID);
                }
                count++;
            }
            if (printer != null)
            {
                // Hands over the device object that TryGetName opened, instead of letting the
                // printer get another one.
                printer.UsbDevice = device;
            }
            return printer;
        }

        /// <summary>
        /// EscPrinterRecognizer ignores these names. The list includes M890, which has no
        /// registration here, so GetPrinterType returns null for it in this class. Blank entries
        /// are dropped before duplicates are removed.
        /// </summary>
        public static List<string> GetNorlenexTubePrinterNames()
        {
            var names = new List<string>()
            {
                "P800",
                "PT1010",
                "RN-2000",
                "SPT2022" ,
                "PC2600",
                "DR700",
                "P900",
                "PT1020",
                "P995CH",
                "M780",
                "M790",
                "P990",
                "M890",
            };
            return names.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(new StringIgnoreCaseComparer()).ToList();
        }

        /// <summary>
        /// A subset of GetNorlenexTubePrinterNames.
        /// </summary>
        public static List<string> GetTubePrinterP900sNames()
        {
            var names = new List<string>()
            {
                "P900",
                "PT1020",
                "M780",
                "M790",
                "P990",
                "P995CH",
            };
            return names.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(new StringIgnoreCaseComparer()).ToList();
        }

        /// <summary>
        /// Clears the flag, then waits 500 ms so that the retry loops can see it between steps.
        /// </summary>
        public override void CancelGetPrintName()
        {
            this.needContinue = false;
            Thread.Sleep(500);
        }
    }
}
