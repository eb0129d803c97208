/*
 * Identifies USB printers by asking the device for its model name and mapping that name to a
 * printer class. The constructor registers VID/PID pairs and name-to-type entries, and loads tube
 * printer names to skip. GetPrinter retries TryGetName up to five times. TryGetName reopens the
 * device and tries GetName, then loops over the RFID name query and a fresh GetName.
 * GetPrinterType resolves the name through exact, before-underscore, case-insensitive and
 * substring matching. The volatile needContinue flag, cleared by CancelGetPrintName, stops both
 * retry loops.
 */
using Print.Printers;
using Print.Printers.Categorys;
using Norlenex.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using USB;
using Utils;
using System.Threading;


namespace Print.Recognizers
{
    public class EscPrinterRecognizer : UsbPrinterRecognizerBase
    {
        /// <summary>
        /// Names that make GetPrinter return null at once. IsToBeIgnore compares entries with the
        /// upper-cased device name, so an entry matches only if it is stored in upper case.
        /// </summary>
        protected List<String> _ignoredPrinters = new List<string>();
        /// <summary>
        /// CancelGetPrintName clears this to stop the retry loops in GetPrinter and TryGetName.
        /// GetPrinter sets it back to true when it starts.
        /// </summary>
        private volatile bool needContinue = true;

        /// <summary>
        /// Register stores keys upper-cased. CanRecognize and the first step of GetPrinterType look
        /// them up with exact, case-sensitive matches.
        /// </summary>
        private Dictionary<String, Type> _printerTypes = new Dictionary<String, Type>();
        /// <summary>
        /// Escос打印机识别器
        /// </summary>
        public EscPrinterRecognizer()
        {
            // Registers the USB vendor and product ID pairs this recognizer accepts through the
            // base class.
            AddSupportedPrinter("0483", "5720");
            AddSupportedPrinter("0483", "5721");
            AddSupportedPrinter("0483", "5741");
            AddSupportedPrinter("0483", "5740");

            // Tube printer names go into the ignore list, so those devices are left to another
            // recognizer. A null result leaves the list empty.
            var names = TubePrinterRecognizer.GetNorlenexTubePrinterNames();
            if (names != null)
            {
                names.ForEach(p => {
                    _ignoredPrinters.Add(p);
                });
            }

            // Several names share one type; for example, T-100EU, pt-128dc and pt-112dc all give
            // PT112DC. Register keeps the first entry for a key, so the later PT20 and PT26 lines
            // leave PT20Pro and PT26Pro in place.
            Register("Q20P", typeof(Q20P));
            Register("Q26", typeof(Q26P));
            Register("PT20", typeof(PT20Pro));
            Register("PT26", typeof(PT26Pro));
            Register("A20", typeof(A20));
            Register("A26", typeof(A26));
            Register("PT20", typeof(PT20));
            Register("Q20", typeof(PT20));
            Register("Q21", typeof(PT20));
            Register("PT26", typeof(PT26Pro));
            Register("C64DC", typeof(C64DC));
            Register("C-64dc", typeof(C64DC));
            Register("PT-65DC", typeof(Print.Printers.PT65DC));
            Register("PT-66DC", typeof(Print.Printers.PT66DC));
            Register("C-60DC", typeof(Print.Printers.C60DC));
            Register("XC-200", typeof(Print.Printers.XC_200));
            Register("XC200", typeof(Print.Printers.XC200));
            Register("C-69DC", typeof(Print.Printers.C69DC));

            Register("C-62DC", typeof(Print.Printers.C62DC));
            Register("CM-50", typeof(Print.Printers.CM50));

            Register("RT2006", typeof(Print.Printers.RT2006));

            Register("Welcome", typeof(Print.Printers.Welcome));

            Register("TM90N", typeof(Print.Printers.TM90N));
            Register("TM95N", typeof(Print.Printers.TM95N));
            Register("TM900N", typeof(Print.Printers.TM900N));
            Register("T20", typeof(Print.Printers.T20));
            Register("TE37", typeof(Print.Printers.PT66DC));


            Register("norlenex-hd61-h", typeof(Print.Printers.NORLENEX_HD61_H));

            Register("pt-60dc", typeof(Print.Printers.PT60DC));
            Register("pt-63dc", typeof(Print.Printers.PT63DC));
            Register("pt-67dc", typeof(Print.Printers.PT67DC));

            Register("pt-68dc", typeof(Print.Printers.PT68DC));
            Register("pt-69dc", typeof(Print.Printers.PT69DC));
            Register("c51dc", typeof(Print.Printers.C51DC));
            Register("c52dc", typeof(Print.Printers.C52DC));
            Register("c56dc", typeof(Print.Printers.C56DC));

            Register("C-68DC", typeof(Print.Printers.C68DC));

            Register("PT-55DC", typeof(Print.Printers.PT55DC));
            Register("C51DC1", typeof(Print.Printers.PTC51DC));
            Register("PT-51DC", typeof(Print.Printers.PT51DC));
            Register("PT-51DC1", typeof(Print.Printers.PT51DC1));
            Register("C56DC1", typeof(Print.Printers.C56DC1));

            Register("PT-50DC", typeof(Print.Printers.PT50DC));
            Register("sp-60", typeof(Print.Printers.SP60));
            Register("PT-82DC", typeof(Print.Printers.PT82DC));
            Register("PT-81DC", typeof(Print.Printers.PT82DC));
            Register("kr80", typeof(Print.Printers.KR80));
            Register("pt-112dc", typeof(Print.Printers.PT112DC));
            Register("T-100EU", typeof(Print.Printers.PT112DC));
            Register("pt-128dc", typeof(Print.Printers.PT112DC));
            Register("pt-29eu", typeof(Print.Printers.PT_29EU));
            Register("pt29eu", typeof(Print.Printers.PT_29EU));
            Register("pt-36eu", typeof(Print.Printers.PT_36EU));
            Register("xc300", typeof(Print.Printers.PT_29EU));
            Register("P25", typeof(Print.Printers.PT_29EU));

            Register("T30", typeof(Print.Printers.PT_29EU));
            Register("pt30", typeof(Print.Printers.PT30));

        }

        public override bool CanRecognize(UsbPrinterID printerID)
        {
            // A non-blank name must be an exact key before the base ID check runs. A blank name
            // goes to the base check alone.
            if (!String.IsNullOrWhiteSpace(printerID.Name) && !_printerTypes.ContainsKey(printerID.Name)) return false;
            return base.CanRecognize(printerID);
        }

        protected USBPrinter GetPrinterByNameOrPath(String name, String vpath)
        {
            USBPrinter printer = null;
            // The type comes from GetPrinterType, and the printer is built through the constructor
            // that takes the device path. An unknown name yields null.
            Type type = GetPrinterType(new UsbPrinterID() { Name = name, VPath = vpath });
            if (type != null)
            {
                printer = (USBPrinter)Activator.CreateInstance(type, vpath);
            }
            if (printer != null && !String.IsNullOrEmpty(name))
            {
                if (!printer.EnabledDefaultName)
                {
                    printer.Name = name;
                }
                else
                {
                    // With default names enabled, the text after the first underscore is appended
                    // to DefaultName, so "PT20_ABCD" becomes DefaultName + "_ABCD". Any further
                    // parts are dropped, and a name without an underscore leaves Name as the
                    // printer set it.
                    int i = name.IndexOf("_");
                    if (i != -1)
                    {
                        string[] arrName = name.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                        //处理特别长的名字
                        if (arrName.Length > 1)
                        {
                            printer.Name = printer.DefaultName + "_" + arrName[1];
                        }
                    }
                }
            }
            return printer;
        }

        /// <summary>
        /// 根据打印机ID创建打印机
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public override USBPrinter GetPrinter(UsbPrinterID printerID)
        {
            // Reset so that a cancel from an earlier call does not stop this one.
            needContinue = true;
            var device = USBPrinter.GetUsbDevice(printerID.VPath);
            USBPrinter printer = null;
            var num = 5;
            var count = 0;
            // Makes up to five attempts, each a full TryGetName with its own sleeps. The loop ends
            // early when a printer is built, when the call is cancelled, or when the ignore check
            // returns null.
            while (printer == null && count < num && needContinue)
            {
                String name = TryGetName(device);
                if (!String.IsNullOrWhiteSpace(name))
                {
                    if (IsToBeIgnore(name)) return null;
                    printer = this.GetPrinterByNameOrPath(name, printerID.VPath);
                }
                count++;
            }

            // For PT20Pro only, the device opened during detection is closed and its cache entry
            // removed before the printer is returned.
            if (printer != null && printer is PT20Pro)
            {
                if (device != null) device.Close(false, false);
                USBPrinter.RemoveCache(printerID.VPath);
            }

            return printer;
        }

        protected bool IsToBeIgnore(String printerName)
        {
            return _ignoredPrinters.Exists(name => name == printerName.ToUpper());
        }

        /// <summary>
        /// 试图从设备中获取设别名称
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        protected String TryGetName(IUsbDevice device)
        {
            // Closes and reopens the device with half-second pauses around the open. A failed open
            // returns null; running out of retries returns an empty string.
            device.Close(true, false);
            //winusb释放usb需要时间，500ms偶现打印机不识别，1000ms完全可以稳定使用
            Thread.Sleep(500);
            var open = device.Open();
            Thread.Sleep(500);
            if (!open)
                return null;

            String name = GetName(device);
            if (!String.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            var num = 5;
            var count = 0;
            // Each pass first returns any name from the previous pass's GetName. It then tries the
            // RFID query, clears the read channel, reopens the device and calls GetName again.
            // That is about 1.5 s of sleep per pass, for up to five passes.
            while (count < num && needContinue)
            {
                if (!String.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
                System.Threading.Thread.Sleep(500);
                name = GetRFIDPrinterName(device);

                if (!String.IsNullOrWhiteSpace(name))
                {
                    return name;
                }

                device.ClearReadChannel();
                device.Close(false, false);
                System.Threading.Thread.Sleep(500);
                device.Open();
                Thread.Sleep(500);
                name = GetName(device);

                count++;
            }

            return string.Empty;
        }

        protected string GetRFIDPrinterName(IUsbDevice device)
        {
            // Returns the RFID name upper-cased with null characters trimmed from both ends.
            // Returns an empty string when the device is not RFID or the name is blank.
            if (RFIDPrinter.IsRFIDPrinter(device))
            {
                var name2 = RFIDPrinter.GetPrinterName(device);
                if (!String.IsNullOrWhiteSpace(name2))
                {
                    name2 = name2.ToUpper().Trim('\0');
                    return name2;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取设备名称
        /// </summary>
        /// <param name="device"></param>
        /// <param name="initialize"></param>
        /// <returns></returns>
        protected String GetName(IUsbDevice device, bool initialize = false)
        {
            // Clears stale input so the reply belongs to this request. Both commands are sent with
            // a wait argument of 2000.
            device.ClearReadChannel();
            byte[] command;
            if (initialize)
            {
                command = device.WriteAndRead(PrintCmdBytes.GetNameCmd2, 2000);
            }
            else
            {
                command = device.WriteAndRead(PrintCmdBytes.GetNameCmd, 2000);
            }

            // An RFID-format reply yields null, which TryGetName treats like a failed read.
            if (RFIDPrinter.IsRFIDPackage(command)) return null;

            if (command != null && command.Length > 0)
            {
                //兼容古董机，前2个或1个字符在获取名称时问题,先判断最后一位不是结束符，丢弃该数据，再次读取判断，若不匹配返回结束符，方法等待时间300ms
                if (command.Last() != (byte)0)
                {
                    var command2 = command;
                    command = device.WriteAndRead(PrintCmdBytes.GetNameCmd, 2000);
                    if (command == null || !(command.Length > 0) || (!IsEquals(command2, command) && command.Last() != (byte)0))
                    {
                        return string.Empty;
                    }
                }

                // Decodes with the system default code page and keeps the text before the first
                // embedded null. xc200 and xc-200, in any case, become XC200. Names shorter than
                // two characters count as failure.
                string name = System.Text.Encoding.Default.GetString(command);
                name = name.Trim('\0').Split('\0').First();
                if (name.ToLower().Equals("xc200") || name.ToLower().Equals("xc-200")) return "XC200";
                if (name.Length >= 2)
                {
                    LogUtil.Info($"Name :{name}");
                    return name;
                }
            }
            LogUtil.Info($"Get Name Failed!!!!");
            return string.Empty;
        }

        //BUG18339 判断两次数据（长度、值）是否相同
        private bool IsEquals(byte[] data1, byte[] data2)
        {
            // True only when both arrays are non-null, the same length and equal byte for byte;
            // two nulls compare unequal.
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

        public void Register(String printerName, Type printerType)
        {
            // Keys are upper-cased, and later registrations of an existing key are ignored.
            if (!this._printerTypes.ContainsKey(printerName.ToUpper())) _printerTypes[printerName.ToUpper()] = printerType;
        }

        public override Type GetPrinterType(UsbPrinterID printerID)
        {
            // Null or blank names return null. An exact, case-sensitive key match is tried first.
            if (printerID == null || String.IsNullOrWhiteSpace(printerID.Name)) return null;
            var name = printerID.Name;
            Type printerType = null;
            if (_printerTypes.ContainsKey(name))
            {
                printerType = _printerTypes[name];
            }
            else
            {
                //QR-20P_46_C78E
                if (name.Contains("_") && name.ToLower().StartsWith("q20"))
                {
                    return _printerTypes["Q20P"];
                }

                if (name.Contains("_"))
                {
                    // Otherwise only the part before the first underscore is matched. For example,
                    // "PT20_1234" becomes "PT20", which matches the PT20 key case-insensitively
                    // and yields PT20Pro.
                    name = name.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries)[0];
                }

                var key = _printerTypes.Keys.FirstOrDefault(t => t.ToLower() == name.ToLower());
                if (key != null)
                {
                    return _printerTypes[key];
                }

                // The last resort is a case-sensitive substring match in either direction, taking
                // the first key the dictionary enumerates. For example, "C64" matches "C64DC".
                key = _printerTypes.Keys.FirstOrDefault(x => x.Contains(name) || name.Contains(x));
                if (key != null)
                {
                    printerType = _printerTypes[key];
                }
            }
            return printerType;
        }

        public override void AddSupportedPrinter(UsbPrinterID printerID, Type printerType)
        {
            // The VID/PID pair is added only when the ID is not already recognized and passes the
            // base validity check. A non-blank name is registered either way.
            if (!this.CanRecognize(printerID) && this.IsValidPrinterId(printerID))
            {
                this.AddSupportedPrinter(printerID.VID, printerID.PID);
            }
            if (!String.IsNullOrWhiteSpace(printerID.Name))
            {
                Register(printerID.Name, printerType);
            }
        }

        //BUG20022-【P900】已获取RFID打印机名称、调取标签信息和写入功能重启要点两次
        public override void CancelGetPrintName()
        {
            // Clears the flag that the loops in GetPrinter and TryGetName check on each pass. The
            // half-second sleep delays the caller's return.
            needContinue = false;
            LogUtil.SystemDebug("EscPrinterRecognizer.CancelGetPrintName");
            Thread.Sleep(500);
        }
    }
}
