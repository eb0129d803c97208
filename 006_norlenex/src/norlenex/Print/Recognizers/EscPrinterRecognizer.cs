/*
 * Recognizes ESC printers on four VID/PID pairs by asking each device for its model name over USB
 * and mapping that name to a printer class. GetPrinter repeats TryGetName, which reopens the
 * device and alternates between the plain name query and an RFID name query. Names on the
 * tube-printer list are ignored, so this recognizer returns null for them. GetPrinterType tries an
 * exact key, then the part before '_' compared without case, then a substring match. The volatile
 * needContinue flag, shared by both retry loops, lets CancelGetPrintName stop them from another
 * thread.
 */
using norlenex.Print.Printers;
using norlenex.USB;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace norlenex.Print.Recognizers
{
    /// <summary>
    /// 用于识别ESC打印技术相关打印机
    /// </summary>
    public class EscPrinterRecognizer : UsbPrinterRecognizerBase
    {
        /// <summary>
        /// Filled from TubePrinterRecognizer's name list in the constructor; IsToBeIgnore compares
        /// upper-cased names against it.
        /// </summary>
        protected List<string> _ignoredPrinters = new List<string>();

        /// <summary>
        /// CancelGetPrintName clears this to stop the retry loops in GetPrinter and TryGetName.
        /// GetPrinter sets it back to true when it starts.
        /// </summary>
        volatile bool needContinue = true;
        /// <summary>
        /// 初始化
        /// </summary>
        public EscPrinterRecognizer()
        {
            AddSupportedPrinter("0483", "5720");
            AddSupportedPrinter("0483", "5721");
            AddSupportedPrinter("0483", "5741");
            AddSupportedPrinter("0483", "5740");

            var tubePrinterNames = TubePrinterRecognizer.GetNorlenexTubePrinterNames();
            if (tubePrinterNames != null)
            {
                tubePrinterNames.ForEach(p => _ignoredPrinters.Add(p));
            }

            // Register upper-cases each key and keeps the first type registered for it, so a later
            // duplicate name is ignored.
            Register("PT-66DC", typeof(PT66DC));

            // The models joined from 013/014, registered as 013's recognizer did (PT20 and PT26
            // as 014's: 013's PT20Pro/PT26Pro stay out).
            Register("PT20", typeof(PT20));
            Register("Q20", typeof(PT20));
            Register("Q21", typeof(PT20));
            Register("PT26", typeof(PT26));
            Register("C64DC", typeof(C64DC));
            Register("C-64dc", typeof(C64DC));
            Register("PT-65DC", typeof(PT65DC));
            Register("C-60DC", typeof(C60DC));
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
            Register("PT-82DC", typeof(PT82DC));
            Register("PT-81DC", typeof(PT82DC));
            Register("kr80", typeof(KR80));
            Register("pt-112dc", typeof(PT112DC));
            Register("T-100EU", typeof(PT112DC));
            Register("pt-128dc", typeof(PT112DC));
            Register("pt-29eu", typeof(PT_29EU));
            Register("pt29eu", typeof(PT_29EU));
            Register("pt-36eu", typeof(PT_36EU));
            Register("xc300", typeof(PT_29EU));
            Register("P25", typeof(PT_29EU));
            Register("T30", typeof(PT_29EU));
            Register("pt30", typeof(PT30));
        }

        /// <summary>
        /// 根据打印机名称识别
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public override bool CanRecognize(UsbPrinterID printerID)
        {
            // A non-blank name must be an exact, case-sensitive key, and keys are stored
            // upper-cased. A lower-case name such as "pt-66dc" is therefore rejected here, even
            // though GetPrinterType would match it. IDs without a name fall through to the VID/PID
            // check.
            if (!string.IsNullOrWhiteSpace(printerID.Name) && !_printerTypes.ContainsKey(printerID.Name))
            {
                return false;
            }
            return base.CanRecognize(printerID);
        }

        /// <summary>
        /// Creates the printer through its (vid, pid) constructor. If EnabledDefaultName is off,
        /// the printer takes the reported name. If it is on and the name has a '_', the printer
        /// takes DefaultName plus the second segment. Example: "TE37_0042" resolves to PT66DC,
        /// whose DefaultName is "PT-66DC", so the printer is named "PT-66DC_0042".
        /// </summary>
        protected USBPrinter GetPrinterByNameOrPidVid(string name, string vid, string pid)
        {
            USBPrinter printer = null;
            var printerType = this.GetPrinterType(new UsbPrinterID() { Name = name, VID = vid, PID = pid });
            if (printerType != null)
            {
                printer = (USBPrinter)Activator.CreateInstance(printerType, vid, pid);
            }
            if (printer != null && !string.IsNullOrEmpty(name))
            {
                if (!printer.EnabledDefaultName)
                {
                    printer.Name = name;
                }
                else if (name.IndexOf("_") != -1)
                {
                    var splitStrings = name.Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitStrings.Length > 1)
                    {
                        printer.Name = printer.DefaultName + "_" + splitStrings[1];
                    }
                }
            }
            return printer;
        }

        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            // Resets the flag so that a cancel from an earlier lookup does not end this one at
            // once.
            this.needContinue = true;
            var device = USBPrinter.GetUsbDevice(printerID.VID, printerID.PID);
            USBPrinter printer = null;
            var retryTimes = 5;
            // Up to 5 rounds, and each TryGetName has its own inner retries. A null or empty name
            // simply moves on to the next round.
            for (var count = 0; printer == null && count < retryTimes && needContinue; count++)
            {
                string name = TryGetName(device);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // An ignored name ends the lookup at once with null, and no further rounds are
                    // run.
                    if (IsToBeIgnore(name))
                    {
                        return null;
                    }
                    printer = GetPrinterByNameOrPidVid(name, printerID.VID, printerID.PID);
                }
            }
            return printer;
        }

        protected bool IsToBeIgnore(string printerName)
        {
            // Only the queried name is upper-cased, so entries in the list must already be
            // upper-case to match.
            return this._ignoredPrinters.Exists(name => name == printerName.ToUpper());
        }

        /// <summary>
        /// 尝试获取名称
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        protected string TryGetName(IUsbDevice device)
        {
            // Reopens the device with 500 ms pauses before the first query. It returns null if the
            // open fails, which GetPrinter treats like an empty name.
            device.Close(false, false);
            Thread.Sleep(500);
            var r = device.Open();
            Thread.Sleep(500);
            if (!r)
            {
                return null;
            }

            string name = GetName(device);
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            var retryTimes = 5;
            for (var i = 0; i < retryTimes && needContinue; i++)
            {
                // Checks the name that GetName returned at the end of the previous iteration.
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }

                Thread.Sleep(500);

                // A device that gave no plain name is then asked whether it is an RFID printer.
                name = GetRFIDPrinterName(device);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }

                // Clears pending bytes and reopens the device before the next plain-name query.
                device.ClearReadChannel();
                device.Close(false, false);
                Thread.Sleep(500);
                device.Open();
                Thread.Sleep(500);

                name = GetName(device);
            }

            // Returned when the retries run out or the lookup is cancelled.
            return string.Empty;
        }

        /// <summary>
        /// Returns the RFID name upper-cased with NUL characters trimmed, or empty when the device
        /// is not an RFID printer.
        /// </summary>
        protected string GetRFIDPrinterName(IUsbDevice device)
        {
            var isRFIDPrinter = RFIDPrinter.IsRFIDPrinter(device);
            if (isRFIDPrinter)
            {
                var tempName = RFIDPrinter.GetPrinterName(device);
                if (!string.IsNullOrWhiteSpace(tempName))
                {
                    tempName = tempName.ToUpper().Trim('\0');
                    return tempName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取名称
        /// </summary>
        /// <param name="device"></param>
        /// <param name="initialize"></param>
        /// <returns></returns>
        protected string GetName(IUsbDevice device, bool initialize = false)
        {
            // Clears the read channel so that a stale reply is not taken as the name.
            device.ClearReadChannel();
            byte[] response;
            if (initialize)
            {
                response = device.WriteAndRead(PrintCmdBytes.GetNameCmd2, 2000);
            }
            else
            {
                response = device.WriteAndRead(PrintCmdBytes.GetNameCmd, 2000);
            }

            // Returns null for an RFID-format reply, so that TryGetName goes on to
            // GetRFIDPrinterName.
            if (RFIDPrinter.IsRFIDPackage(response))
            {
                return null;
            }
            if (response != null && response.Length != 0)
            {
                // A reply that does not end in 0 is queried again. The second reply is kept if it
                // equals the first or ends in 0; otherwise the method returns empty. The name is
                // decoded from the second reply.
                if (response.Last() != 0)
                {
                    var cmd = response;
                    response = device.WriteAndRead(PrintCmdBytes.GetNameCmd, 2000);
                    if (response == null || !response.Any() || (!IsEquals(cmd, response) && response.Last() != 0))
                    {
                        return string.Empty;
                    }
                }

                string name = Encoding.Default.GetString(response);
                // Trims NUL characters from both ends, then keeps the text before the first inner
                // NUL. Example: "PT-66DC\0\0" becomes "PT-66DC".
                name = name.Trim('\0').Split('\0').First();

                if (name.ToLower().Equals("xc200") || name.ToLower().Equals("xc-200"))
                {
                    return "XC200";
                }

                if (name.ToLower().Contains("tf980s"))
                {
                    return "TF980S";
                }

                // Names shorter than two characters are rejected and returned as empty.
                if (name.Length >= 2)
                {
                    return name;

                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns false when either array is null or their lengths differ; otherwise it compares
        /// byte by byte.
        /// </summary>
        private bool IsEquals(byte[] data1, byte[] data2)
        {
            if (data1 != null && data2 != null && data1.Length == data2.Length)
            {
                for (int i = 0; i < data1.Length; i++)
                {
                    if (data1[i] != data2[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keys are upper-cased model names, added only through Register.
        /// </summary>
        Dictionary<string, Type> _printerTypes = new Dictionary<string, Type>();

        public void Register(string printerName, Type printerType)
        {
            if (!this._printerTypes.ContainsKey(printerName.ToUpper()))
            {
                this._printerTypes[printerName.ToUpper()] = printerType;
            }
        }

        /// <summary>
        /// Lookup order: an exact key; a "q20..._" name sent straight to "Q20P"; the part before
        /// '_' compared without case; then any key that contains the name or is contained in it.
        /// </summary>
        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            if (printerID == null || string.IsNullOrWhiteSpace(printerID.Name))
            {
                return null;
            }
            
            var name = printerID.Name;
            Type printerType = null;
            if (this._printerTypes.ContainsKey(name))
            {
                printerType = this._printerTypes[name];
            }
            else
            {
                // Uses the indexer directly, which throws KeyNotFoundException if no "Q20P" key
                // exists.
                if (name.Contains("_") && name.ToLower().StartsWith("q20"))
                {
                    return this._printerTypes["Q20P"];
                }
                if (name.Contains("_"))
                {
                    // Keeps only the part before the first '_'. Example: "TE37_0042" becomes
                    // "TE37".
                    name = name.Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries)[0];
                }
                var key = this._printerTypes.Keys.FirstOrDefault(t => t.ToLower() == name.ToLower());
                if (key != null)
                {
                    return this._printerTypes[key];
                }

                // Contains is case-sensitive against the upper-case keys, and the first match in
                // the dictionary's enumeration order wins. Example: "PT26X" matches "PT26".
                key = this._printerTypes.Keys.FirstOrDefault(x => x.Contains(name) || name.Contains(x));
                if (key != null)
                {
                    printerType = this._printerTypes[key];
                }
            }

            return printerType;
        }

        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            // Adds the VID/PID only when the ID is not already recognized and passes
            // IsValidPrinterId. A non-blank name is registered either way.
            if (!CanRecognize(printerID) && IsValidPrinterId(printerID))
            {
                AddSupportedPrinter(printerID.VID, printerID.PID);
            }
            if (!string.IsNullOrWhiteSpace(printerID.Name))
            {
                Register(printerID.Name, printerType);
            }
        }

        /// <summary>
        /// Clears the flag, then waits 500 ms so that running loops can see it. The loops check the
        /// flag only between steps, so a read already in progress still finishes.
        /// </summary>
        public override void CancelGetPrintName()
        {
            this.needContinue = false;
            Thread.Sleep(500);
        }
    }
}
