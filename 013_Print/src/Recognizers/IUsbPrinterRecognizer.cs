/*
 * Contract for recognising USB printers by ID: test whether an ID is supported, map it to a
 * printer type or a printer object, and register more supported devices, either as a vendor and
 * product ID pair or as an ID bound to a printer type.
 */
using System;
using Print.Printers.Categorys;

namespace Print.Recognizers
{
    public interface IUsbPrinterRecognizer
    {
        /// <summary>
        /// 是否支持指定的设备
        /// </summary>
        bool CanRecognize(UsbPrinterID printerID);

        /// <summary>
        /// 获取指定USB设备码对应的打印机类型
        /// </summary>
        /// <returns></returns>
        Type GetPrinterType(UsbPrinterID printerID);

        /// <summary>
        /// 获取打印机满足要求的打印机对象,在本地没有找到则默认为家居外打印机,并且启动协议发现
        /// </summary>
        USBPrinter GetPrinter(UsbPrinterID printerID);

        /// <summary>
        /// 添加支持设备
        /// </summary>
        void AddSupportedPrinter(string vid, string pid);

        void AddSupportedPrinter(UsbPrinterID printerID, Type printerType);
        void CancelGetPrintName();
    }
}
