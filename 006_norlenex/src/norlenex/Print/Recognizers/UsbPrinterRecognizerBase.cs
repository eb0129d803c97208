/*
 * Provides the VID/PID list and matching that both printer recognizers share; subclasses add
 * name-based lookup and printer creation. AddSupportedPrinter(vid, pid) fills the list, and
 * CanRecognize checks an ID against it without regard to case. GetUsbPrinterID builds an ID from a
 * device path by reading the VID and PID out of it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace norlenex.Print.Recognizers
{
    public abstract class UsbPrinterRecognizerBase : IUsbPrinterRecognizer
    {
        /// <summary>
        /// Example: a path containing "VID_0483&amp;PID_5720" yields VID "0483" and PID "5720".
        /// </summary>
        protected static readonly string VID_PID_MatchString = @"VID_(\w{4})&PID_(\w{4})";

        private List<UsbPrinterID> _supportedPrinterIds = new List<UsbPrinterID>();

        public void AddSupportedPrinter(string vid, string pid)
        {
            if (string.IsNullOrWhiteSpace(vid) || string.IsNullOrWhiteSpace(pid))
            {
                return;
            }
            // Blank values are skipped, but duplicates are appended again.
            _supportedPrinterIds.Add(new UsbPrinterID() { VID = vid, PID = pid });
        }

        public virtual bool CanRecognize(UsbPrinterID printerID)
        {
            // Compares without regard to case, and both VID and PID on printerID must be non-null.
            return _supportedPrinterIds.Exists(p => p.PID.ToLower() == printerID.PID.ToLower() && p.VID.ToLower() == printerID.VID.ToLower());
        }

        public static UsbPrinterID GetUsbPrinterID(string vPath)
        {
            UsbPrinterID printerID = new UsbPrinterID();
            printerID.VPath = vPath;
            Regex deviceName = new Regex(VID_PID_MatchString);
            Match match = deviceName.Match(vPath);
            // Without a match, VID and PID stay null and only VPath is set.
            if (match.Success)
            {
                printerID.VID = match.Groups[1].Value;
                printerID.PID = match.Groups[2].Value;
            }
            return printerID;
        }

        protected bool IsValidPrinterId(UsbPrinterID printerID)
        {
            if (printerID == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(printerID.VID) || string.IsNullOrWhiteSpace(printerID.PID))
            {
                return false;
            }
            // IDs whose VID or PID equals "0" or "1" are rejected, as well as blank ones.
            if (printerID.VID=="1" || printerID.PID == "1")
            {
                return false;
            }
            if (printerID.VID == "0" || printerID.PID == "0")
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取支持的打印机Id信息
        /// </summary>
        /// <returns></returns>
        public List<UsbPrinterID> GetSurportedDevices()
        {
            // Returns the live list, so changes made by a caller also change what CanRecognize
            // accepts.
            return this._supportedPrinterIds;
        }

        /// <summary>
        /// 由PID、VID、VPath返回打印机信息。
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public abstract USBPrinter GetPrinter(UsbPrinterID printerID);

        /// <summary>
        /// 获取打印机类型
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public abstract Type GetPrinterType(UsbPrinterID printerID);

        /// <summary>
        /// 添加支持的打印机类型
        /// </summary>
        /// <param name="printerID"></param>
        /// <param name="printerType"></param>
        public abstract void AddSupportedPrinter(UsbPrinterID printerID, Type printerType);
        /// <summary>
        /// 取消获取名称
        /// </summary>
        public abstract void CancelGetPrintName();
    }
}
