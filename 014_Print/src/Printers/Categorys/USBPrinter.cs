/*
 * Base for USB printers that share one device object per path through a static, locked cache. The
 * UsbDevice property creates the device on first use through CreateUsbDevice, which subclasses may
 * override. Send writes raw bytes through that device and reports a failed write as Offlined.
 */
using System.Collections.Generic;
using USB;
using Utils;
namespace Print.Printers.Categorys
{
    /// <summary>
    /// USB打印机
    /// </summary>
    public abstract class USBPrinter : Printer
    {
        #region 构造
        public USBPrinter(string vPath)
            : base(vPath)
        {
            IsOnline = true;
        }
        #endregion
        /// <summary>
        /// Guards every read and write of _devicesCache, so printers created concurrently for the
        /// same path receive the same SyncUsbDevice.
        /// </summary>
        private static object _objectForLock = new object();

        /// <summary>
        /// 设备的缓存（静态的是为了保证缓存的正确）
        /// </summary>
        private static Dictionary<string, IUsbDevice> _devicesCache = new Dictionary<string, IUsbDevice>();

        /// <summary>
        /// Usb设备
        /// </summary>
        private IUsbDevice _usbDevice = null;

        #region 属性
        /// <summary>
        /// 设备
        /// </summary>
        public IUsbDevice UsbDevice
        {
            get
            {
                // Created on first access and then kept for the life of this instance, even if
                // RemoveCache later drops the path from the shared cache.
                if (_usbDevice == null)
                    _usbDevice = CreateUsbDevice();

                return _usbDevice;
            }
        }
        #endregion

        #region 重写方法
        /// <summary>
        /// 创建usb设备（可复写，方便以后兼容其他类型的设备）
        /// </summary>
        /// <returns></returns>
        protected virtual IUsbDevice CreateUsbDevice()
        {
            return GetUsbDevice(this.VPath);
        }

        /// <summary>
        /// 获取Usb设备（静态方法，优化内存占用）
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IUsbDevice GetUsbDevice(string path)
        {
            lock (_objectForLock)
            {
                if (!_devicesCache.ContainsKey(path))
                {
                    var usbDevice = new SyncUsbDevice(path);

                    _devicesCache[path] = usbDevice;
                }
                return _devicesCache[path];
            }
        }
        /// <summary>
        /// 移除缓存
        /// </summary>
        /// <param name="path"></param>
        public static void RemoveCache(string path)
        {
            lock (_objectForLock)
            {
                // Removing a path that is not cached does nothing; the next GetUsbDevice call for
                // a removed path creates a new device.
                _devicesCache.Remove(path);
            }
        }
        #endregion
        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            base.OnPrintTaskBegin(printTask);
        }

        protected override PrinterError Send(byte[] data)
        {
            // Uses a 20-second write timeout; any failed write is reported as Offlined rather than
            // as a more specific error.
            bool result = UsbDevice.Write(data, 20000);

            if (result)
                return PrinterError.NoError;
            else
            {
                return PrinterError.Offlined;
            }
        }
    }
}
