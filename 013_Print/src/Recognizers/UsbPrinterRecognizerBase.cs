/*
 * Defines the printer ID record and the shared base of the USB printer recognizers. The base keeps
 * a list of supported VID/PID pairs that CanRecognize checks, and each subclass decides how a
 * recognized ID becomes a concrete printer type and instance. GetUsbPrinterID pulls the VID and
 * PID out of a device path with a regular expression. IsValidPrinterId screens out IDs with blank
 * or placeholder values before a subclass adds them.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Print.Printers.Categorys;

namespace Print.Recognizers
{
    /// <summary>
    /// USBプリンターID
    /// </summary>
    public class UsbPrinterID
    {
        /// <summary>PID。製品ID
        /// 
        /// </summary>
        public string PID { get; set; }

        /// <summary>VID。ベンダーID
        /// 
        /// </summary>        
        public string VID { get; set; }

        /// <summary>通路
        /// 
        /// </summary>
        public string VPath { get; set; }

        /// <summary>プリンターの名前
        /// 
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Zero when not set. GarviMexPrinterRecognizer treats values above zero as a model type
        /// number.
        /// </summary>
        public int MsType { get; set; }
    }
    /// <summary>USB打印机识别器的抽象基类
    /// 
    /// </summary>
    public abstract class UsbPrinterRecognizerBase : IUsbPrinterRecognizer
    {
        /// <summary>VID_PID_匹配字符串
        /// 
        /// </summary>
        protected static readonly string VID_PID_MatchString = @"VID_(\w{4})&PID_(\w{4})";

        /// <summary>
        /// Duplicates are allowed, since CanRecognize only asks whether any entry matches.
        /// </summary>
        private List<UsbPrinterID> _supportedPrinterIds = new List<UsbPrinterID>();


        /// <summary>获取打印机
        /// 
        /// </summary>
        /// <param name="printerID">印刷機のID</param>
        /// <returns></returns>
        public abstract USBPrinter GetPrinter(UsbPrinterID printerID);

        /// <summary>得到打印机的类型
        /// 
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public abstract Type GetPrinterType(UsbPrinterID printerID);

        /// <summary>添加支持的打印机
        /// 
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        public void AddSupportedPrinter(string vid, string pid)
        {
            // Blank values are ignored silently rather than stored.
            if (string.IsNullOrWhiteSpace(vid) || string.IsNullOrWhiteSpace(pid)) return;

            _supportedPrinterIds.Add(new UsbPrinterID
            {
                VID = vid,
                PID = pid,
            });
        }

        /// <summary>判断是否可以识别该打印机
        /// 
        /// </summary>
        /// <param name="printerID">印刷機のVIDとPID</param>
        /// <returns></returns>
        public virtual bool CanRecognize(UsbPrinterID printerID)
        {
            // Exact, case-sensitive comparison of PID and VID; Name and MsType play no part here,
            // and a null ID throws.
            return _supportedPrinterIds.Exists(p => p.PID == printerID.PID && p.VID == printerID.VID);
        }

        /// <summary>添加支持的打印机及其类型
        /// 
        /// </summary>
        /// <param name="printerID">印刷機のID</param>
        /// <param name="printerType"></param>
        public abstract void AddSupportedPrinter(UsbPrinterID printerID, Type printerType);

        public abstract void CancelGetPrintName();

        /// <summary>从设备路径获取打印机ID
        /// 
        /// </summary>
        /// <param name="vPath"></param>
        /// <returns></returns>
        public static UsbPrinterID GetUsbPrinterID(string vPath)
        {
            var id = new UsbPrinterID();
            id.VPath = vPath;
            // Case-sensitive match on exactly four word characters after each tag, so a path
            // containing "VID_0483&PID_5720" gives VID "0483" and PID "5720", while lower-case
            // "vid_" does not match.
            var vidpidReg = new Regex(VID_PID_MatchString);
            var match = vidpidReg.Match(vPath);
            // On no match, VID and PID stay null, so later lookups by pair find nothing.
            if (match.Success)
            {
                id.VID = match.Groups[1].Value;
                id.PID = match.Groups[2].Value;
            }
            return id;
        }
        protected bool IsValidPrinterId(UsbPrinterID printerID)
        {
            if (printerID == null) return false;
            if (string.IsNullOrWhiteSpace(printerID.VID) || string.IsNullOrWhiteSpace(printerID.PID)) return false;
            // Besides blank values, the literal strings "0" and "1" are rejected for either ID.
            if (printerID.VID == "1" || printerID.PID == "1") return false;
            if (printerID.VID == "0" || printerID.PID == "0") return false;
            return true;
        }
    }

}
