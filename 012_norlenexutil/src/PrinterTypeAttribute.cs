/*
 * Class-level attribute that records a Type, set once in the constructor and read back through
 * PrinterType.
 */
using System;

namespace norlenex.Util
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PrinterTypeAttribute : Attribute
    {
        private Type _printerType;

        public PrinterTypeAttribute(Type PrinterType)
        {
            _printerType = PrinterType;
        }

        /// <summary>
        /// 获取打印机类型
        /// </summary>
        public Type PrinterType { get { return _printerType; } }
    }
}
