/*
 * Defines the recognizer contract and a base class that keeps a list of supported USB
 * vendor/product ID pairs. GetUsbPrinterID parses those IDs out of a device path, CanRecognize
 * matches an ID against the list, and subclasses supply the lookup from ID to printer type and
 * instance. UsbPrinterID carries the parsed IDs along with the path, a display name and a model
 * code.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Print.Printers;
using Print.Printers.Categorys;
using System;

namespace Print.Recognizers
{
    //USB打印机识别器
    public interface IUsbPrinterRecognizer
    {
        //判断是否支持特定USB打印机ID的对象
        //如果支持，返回相应的对象实例
        //否则返回null
        USBPrinter GetPrinter(UsbPrinterID printerID);

        //判断是否支持特定USB打印机ID的类型
        //如果支持，返回相应的类型
        //否则返回null
        Type GetPrinterType(UsbPrinterID printerID);

        /// <summary>
        /// Both recognizers here register the type so that a later GetPrinterType call for the same
        /// ID returns it.
        /// </summary>
        void AddSupportedPrinter(UsbPrinterID printerID, Type printerType);
    }

    //用于依赖于USB描述的打印机识别器
    public abstract class UsbPrinterRecognizerBase : IUsbPrinterRecognizer
    {
        private readonly List<UsbPrinterID> _supportedPrinterIds = new List<UsbPrinterID>();

        public abstract USBPrinter GetPrinter(UsbPrinterID printerID);
        public abstract Type GetPrinterType(UsbPrinterID printerID);
        public abstract void AddSupportedPrinter(UsbPrinterID printerID, Type printerType);

        public void AddSupportedPrinter(string vid, string pid)
        {
            // IDs with a blank part are ignored. Duplicates are not checked, so the same pair can
            // be listed more than once.
            if (string.IsNullOrWhiteSpace(vid) || string.IsNullOrWhiteSpace(pid)) return;

            _supportedPrinterIds.Add(new UsbPrinterID()
            {
                VID = vid,
                PID = pid
            });
        }

        public virtual bool CanRecognize(UsbPrinterID printerID)
        {
            // Compares the strings exactly, so case matters: "5a19" does not match a listed
            // "5A19".
            return _supportedPrinterIds.Exists(p => p.PID == printerID.PID && p.VID == printerID.VID);
        }

        /// <summary>
        /// Captures the four word characters after "VID_" and after "PID_". For example,
        /// "...VID_0483&amp;PID_5A19..." gives VID "0483" and PID "5A19".
        /// </summary>
        protected static readonly string VID_PID_MatchString = @"VID_(\w{4})&PID_(\w{4})";

        public static UsbPrinterID GetUsbPrinterID(string vPath)
        {
            UsbPrinterID printerID = new UsbPrinterID();
            printerID.VPath = vPath;
            Regex reg = new Regex(VID_PID_MatchString);
            Match match = reg.Match(vPath);
            // Without a match, only VPath is set and VID and PID stay null. CanRecognize then
            // matches no listed pair, because listed pairs are never blank.
            if (match.Success)
            {
                printerID.VID = match.Groups[1].Value;
                printerID.PID = match.Groups[2].Value;
            }
            return printerID;
        }

        protected bool IsValidPrinterId(UsbPrinterID printerID)
        {
            if (printerID == null) return false;
            if (string.IsNullOrWhiteSpace(printerID.VID) ||
                string.IsNullOrWhiteSpace(printerID.PID)) return false;

            // Values of "0" or "1" are rejected in the same way as blanks.
            if (printerID.VID == "1" || printerID.PID == "1") return false;
            if (printerID.VID == "0" || printerID.PID == "0") return false;
            return true;
        }



    }

    public class UsbPrinterID
    {
        public string PID { get; set; }
        public string VID { get; set; }
        public string VPath { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Defaults to 0, which GarviMexPrinterRecognizer.CanRecognize treats as "no model code".
        /// </summary>
        public int MsType { get; set; }
    }
}
