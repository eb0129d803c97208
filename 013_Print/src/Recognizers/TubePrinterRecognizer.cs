/*
 * Recognizes tube printers, where one VID/PID pair covers many models, so the model is identified
 * by a name read from the device over USB. Types are registered under an upper-cased
 * "VID_PID_NAME" key, and four product IDs each map the same names to a different family of
 * classes. GetPrinter repeatedly asks the device for its name through TryGetName and GetName, then
 * builds the class for the path's VID/PID plus that name. The volatile needContinue flag is set at
 * the start of GetPrinter and cleared by CancelGetPrintName from another thread, and it ends both
 * retry loops early. A name listed in _ignoredPrinters makes GetPrinter return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Print.Printers.Categorys;
using USB;
using Utils;
using Common.Extentions;
using Common.Enums;
using Print.Printers;

namespace Print.Recognizers
{
    public class TubePrinterRecognizer : UsbPrinterRecognizerBase
    {
        /// <summary>
        /// Key为vid_pid_name
        /// </summary>
        private Dictionary<string, Type> _printerTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Compared with the upper-cased device name, so entries must be stored in upper case to
        /// match; it starts empty.
        /// </summary>
        protected List<string> _ignoredPrinters = new List<string>();

        public TubePrinterRecognizer()
        {
            // These are the supported VID/PID pairs; the name-specific types below are looked up
            // only after a name has been read from the device.
            AddSupportedPrinter("0483", "5720");
            AddSupportedPrinter("0483", "5734");
            AddSupportedPrinter("0483", "5731");
            AddSupportedPrinter("0483", "5736");

            #region 通常
            Register("0483", "5720", "P800", typeof(P800));
            Register("0483", "5720", "PT1010", typeof(PT1010));
            // Several names can share one class; SPT2022 and PC2600 use PT1010's class here.
            Register("0483", "5720", "SPT2022", typeof(PT1010));
            Register("0483", "5720", "PC2600", typeof(PT1010));
            
            Register("0483", "5720", "DR700", typeof(DR700));
            Register("0483", "5720", "P900", typeof(P900));
            Register("0483", "5720", "PT1020", typeof(PT1020));
            Register("0483", "5720", "P995CH", typeof(P995CH));
            Register("0483", "5720", "M780", typeof(M780));
            Register("0483", "5720", "M790", typeof(M790));
            Register("0483", "5720", "P990", typeof(P990));
            #endregion

            #region 多颜色(Handle=>5734)
            Register("0483", "5734", "P800", typeof(OffsetOptimizeP800));
            Register("0483", "5734", "PT1010", typeof(OffsetOptimizePT1010));
            Register("0483", "5734", "SPT2022", typeof(OffsetOptimizePT1010));
            Register("0483", "5734", "PC2600", typeof(OffsetOptimizePT1010));
            Register("0483", "5734", "DR700", typeof(OffsetOptimizeDR700));
            #endregion

            #region 机械偏移优化(5731)
            Register("0483", "5731", "P800", typeof(MachineryOffsetOptimizeP800));
            Register("0483", "5731", "PT1010", typeof(MachineryOffsetOptimizePT1010));
            Register("0483", "5731", "SPT2022", typeof(MachineryOffsetOptimizePT1010));
            Register("0483", "5731", "PC2600", typeof(MachineryOffsetOptimizePT1010));
            Register("0483", "5731", "DR700", typeof(MachineryOffsetOptimizeDR700));
            #endregion

            #region Tube管Auto
            Register("0483", "5736", "P800", typeof(HalfCutAutoP800));
            Register("0483", "5736", "PT1010", typeof(HalfCutAutoPT1010));
            Register("0483", "5736", "SPT2022", typeof(HalfCutAutoPT1010));
            Register("0483", "5736", "PC2600", typeof(HalfCutAutoPT1010));
            Register("0483", "5736", "DR700", typeof(HalfCutAutoDR700));
            Register("0483", "5736", "MAXTUBE V", typeof(MaxTubeV));
            Register("0483", "5736", "RN-2000", typeof(HalfCutAutoPT1010));
            Register("0483", "5736", "SF1010", typeof(HalfCutAutoP800));            
            #endregion
        }

        /// <summary>得到打印机VID_PID+Name的特定Key
        /// 
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public static string GetPrinterInfoKey(string vid, string pid, string printerName)
        {
            // Upper-casing makes lookups ignore case: "0483", "5720", "p800" gives
            // "0483_5720_P800".
            return (vid + "_" + pid + "_" + printerName).ToUpper();
        }

        /// <summary>得到打印机VID_PID+Name的特定Key
        /// 
        /// </summary>
        /// <param name="usbPrinterID"></param>
        /// <returns></returns>
        public static string GetPrinterInfoKey(UsbPrinterID usbPrinterID)
        {
            return (usbPrinterID.VID + "_" + usbPrinterID.PID + "_" + usbPrinterID.Name).ToUpper();
        }

        public void Register(string vid, string pid, string printerName, Type printerType)
        {
            if (string.IsNullOrWhiteSpace(vid) || string.IsNullOrWhiteSpace(pid) || string.IsNullOrWhiteSpace(printerName)) return;

            var key = GetPrinterInfoKey(vid, pid, printerName);
            // The first registration of a key wins and later ones are ignored, so
            // AddSupportedPrinter cannot replace a built-in type.
            if (!_printerTypes.ContainsKey(key))
                _printerTypes[key] = printerType;
        }

        /// <summary>
        /// 判断是否可以处理,如果VID PID是已知设备，需要做拓展处理，而不是直接丢弃
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public override bool CanRecognize(UsbPrinterID printerID)
        {
            // A registered VID/PID/name combination is accepted even if its pair was never added
            // to the base list; otherwise the plain VID/PID check decides.
            if (printerID == null || string.IsNullOrWhiteSpace(printerID.VID) || string.IsNullOrWhiteSpace(printerID.PID)) return false;
            var key = GetPrinterInfoKey(printerID);
            if (_printerTypes.ContainsKey(key)) return true;

            return base.CanRecognize(printerID);
        }

        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            if (printerID == null || printerType == null) return;
            //如果已有对应的设备，则增加类型即可,不用增加ID

            if (!CanRecognize(printerID) && IsValidPrinterId(printerID))
            {
                AddSupportedPrinter(printerID.VID, printerID.PID);
            }

            // A name-less ID only extends the supported pairs; without a name, no type can be
            // found for it later.
            if (!string.IsNullOrWhiteSpace(printerID.Name) && !string.IsNullOrWhiteSpace(printerID.VID) && !string.IsNullOrWhiteSpace(printerID.PID))
            {
                Register(printerID.VID, printerID.PID, printerID.Name, printerType);
            }
        }
        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            // Every part of the key must be non-blank, so an ID whose name has not been read yet
            // gets null.
            if (printerID == null || string.IsNullOrWhiteSpace(printerID.Name) ||
                    string.IsNullOrWhiteSpace(printerID.PID) || string.IsNullOrWhiteSpace(printerID.VID))
                return null;

            var key = GetPrinterInfoKey(printerID);

            Type type = null;

            if (_printerTypes.ContainsKey(key))
            {
                type = _printerTypes[key];
            }

            return type;
        }

        /// <summary>名前を取得する
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        protected string GetName(IUsbDevice device)
        {
            var bs = device.WriteAndRead(PrintCmdBytes.GetNameCmd2, 2000);            
            // A reply counts only if it is non-empty and its last byte is zero.
            if (bs != null && bs.Length > 0 && bs.Last() == 0)
            {
                var name = Encoding.Default.GetString(bs);
                // Underscores are removed and whitespace is trimmed, but the trailing '\0' stays
                // and counts toward the 4-to-19 length check: the reply "P800\0" gives "P800\0",
                // which has length 5 and passes.
                name = name.Replace("_", "").Trim();
                if (name.Length > 3 && name.Length < 20)
                {
                    LogUtil.Info("Tube Name :" + name);
                    return name;

                }
            }

            LogUtil.Info("Get Tube Name Failed！");
            return string.Empty;
        }

        /// <summary>尝试获取名称
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        protected string TryGetName(IUsbDevice device)
        {
            // Closes and reopens the device before asking, with short pauses around the reopen; a
            // failed open returns null, while running out of retries returns an empty string, and
            // callers treat both as blank.
            device.Close(false);
            Thread.Sleep(100);
            var isOpen = device.Open();
            Thread.Sleep(100);
            if (!isOpen) return null;
            var name = GetName(device);
            //无法获取到名称時に、最大１０回まで試す
            int time = 10;
            int count = 0;
            // Up to 10 further attempts, each with about 2.1 s of sleeps plus a clear and reopen
            // of the channel; a cancel stops the loop before the next attempt.
            while (count < time && needContinue)
            {
                // Accepts a non-blank name with at most one '\0', which is then trimmed, so
                // "P800\0" becomes "P800".
                if (!string.IsNullOrWhiteSpace(name) && name.Where(c => c == '\0').Count() <= 1)
                {
                    return name.Trim('\0');
                }
                else
                {
                    Thread.Sleep(1000);
                    device.ClearReadChannel();
                    device.Close(false);
                    Thread.Sleep(100);
                    device.Open();
                    Thread.Sleep(1000);
                    name = GetName(device);
                    count++;
                }
            }
            return string.Empty;
        }

        protected USBPrinter GetPrinterByNameWithPath(string name, string vpath)
        {
            USBPrinter printer = null;

            // VID and PID come from parsing the path, not from the ID the caller passed; if the
            // path does not match the pattern they stay null and no type is found.
            var printerID = GetUsbPrinterID(vpath);
            printerID.Name = name;
            printerID.VPath = vpath;
            var type = GetPrinterType(printerID);

            if (type != null)
            {
                printer = (USBPrinter)Activator.CreateInstance(type, vpath);
            }
            if (printer != null && !string.IsNullOrEmpty(name))
            {
                // The name read from the device replaces whatever Name the class constructor set.
                printer.Name = name;
            }
            return printer;
        }

        protected bool IsToBeIgnore(string printerName)
        {
            // Only the name being looked up is upper-cased; the list entries are compared as
            // stored.
            return _ignoredPrinters.Exists(name => name == printerName.ToUpper());
        }

        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            needContinue = true;
            IUsbDevice device = USBPrinter.GetUsbDevice(printerID.VPath);
            USBPrinter printer = null;
            // The outer loop runs up to 10 TryGetName rounds, and each round retries up to 10
            // times itself, so a silent device can block the caller for minutes unless
            // CancelGetPrintName is called.
            var count = 10;
            var currentCount = 0;
            while (printer == null && currentCount < count && needContinue)
            {
                var name = TryGetName(device);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // An ignored model returns null at once, with no further retries.
                    if (IsToBeIgnore(name)) return null;
                    printer = GetPrinterByNameWithPath(name, printerID.VPath);
                }
                currentCount++;
            }
            return printer;
        }

        public static List<string> GetNorlenexTubePrinterNames()
        {
            // Static name lists for callers; blanks and repeats are dropped using
            // StringIgnoreCaseComparer.
            var printerNames = new List<string> { "P800", "PT1010", "RN-2000", "SPT2022", "PC2600", "DR700", "P900", "PT1020", "P995CH", "M780", "M790", "P990", "M890" };
            //重複を削除する
            printerNames = printerNames.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(new StringIgnoreCaseComparer()).ToList();

            return printerNames;
        }

        public static List<string> GetTubePrinterP900sNames()
        {
            var ss = new List<string> { "P900", "PT1020", "M780", "M790", "P990", "P995CH" };
            //重複を削除する
            ss = ss.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(new StringIgnoreCaseComparer()).ToList();

            return ss;
        }

        /// <summary>
        /// Volatile, so a cancel made on another thread is seen by the loops in TryGetName and
        /// GetPrinter without a cached value.
        /// </summary>
        private volatile bool needContinue = true;
        public override void CancelGetPrintName()
        {
            // The flag stays cleared until the next GetPrinter sets it again. The caller is
            // blocked for 500 ms.
            needContinue = false;
            LogUtil.SystemDebug("TubePrinterRecognizer.CancelGetPrintName");
            Thread.Sleep(500);
        }
    }

}
