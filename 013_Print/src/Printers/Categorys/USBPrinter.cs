/*
 * Base class for printers reached over USB. Each printer lazily takes its IUsbDevice from a static
 * cache keyed by path, so printers with the same path share one device object. All cache access
 * goes through one lock, and Send writes a whole buffer with a 20 s timeout, reporting failure as
 * Offlined.
 */
using System.Collections.Generic;
using USB;

namespace Print.Printers.Categorys
{
    public abstract class USBPrinter : Printer
    {
        /// <summary>
        /// Guards every read and write of _devicesCache.
        /// </summary>
        private static object _objectForLock = new object();

        private static Dictionary<string, IUsbDevice> _devicesCache = new Dictionary<string, IUsbDevice>();

        private USB.IUsbDevice _usbDevice;

        public delegate void OnPrintStatusChangedEventHandler(PrinterError? newPrinterError);

        public event OnPrintStatusChangedEventHandler OnPrintStatusChangedEvent;

        public USBPrinter(string vPath) : base(vPath)
        {
            IsOnline = true;
        }

        protected virtual void OnPrintStatusChanged(PrinterError? printerError)
        {
            OnPrintStatusChangedEvent?.Invoke(printerError);
        }

        /// <summary>
        /// The device is fetched once and kept; later changes to the static cache do not replace it
        /// for this printer.
        /// </summary>
        public USB.IUsbDevice UsbDevice
        {
            get
            {
                if (_usbDevice == null)
                {
                    _usbDevice = CreateUsbDevice();
                }

                return _usbDevice;
            }
        }

        protected virtual void OnDataReceive(byte[] data) { }

        public object DataContext
        {
            get;
            set;
        }

        public string RFIDNum
        {
            get;
            protected set;
        }

        protected virtual IUsbDevice CreateUsbDevice()
        {
            return GetUsbDevice(VPath, null);
        }

        public virtual void OnPrinterDeviceListenStart() { }

        public virtual void OnPrinterDeviceListenStop(bool isAppExit = false) { }

        public virtual void OnDeviceRemoved(string deviceID) { }
        public virtual void OnDeviceInserted(string deviceID) { }

        public virtual void OnPrintInit() { }

        public virtual void OnPrintTaskStateChanged(PrintTask printTask)
        {
        }

        /// <summary>
        /// Creates a SyncUsbDevice on the first request for a path and returns that same instance
        /// afterwards.
        /// </summary>
        public static IUsbDevice GetUsbDevice(string path, string HardwareID = null)
        {
            lock (_objectForLock)
            {
                if (!_devicesCache.ContainsKey(path))
                {
                    _devicesCache[path] = new SyncUsbDevice(path);
                }
                return _devicesCache[path];
            }
        }

        /// <summary>
        /// Removing or replacing an entry does not close the old device, which printers already
        /// holding it keep using.
        /// </summary>
        public static void RemoveCache(string path)
        {
            lock (_objectForLock)
            {
                _devicesCache.Remove(path);
            }
        }

        public static void AddCache(string path)
        {
            lock (_objectForLock)
            {
                _devicesCache[path] = new SyncUsbDevice(path);
            }
        }

        public static void AddCache(string path, IUsbDevice usbDevice)
        {
            lock (_objectForLock)
            {
                _devicesCache[path] = usbDevice;
            }
        }

        /// <summary>
        /// Closes every cached device before clearing, all under the lock so no other thread can
        /// add one in between.
        /// </summary>
        public static void RemoveAllDeviceCache()
        {
            lock (_objectForLock)
            {
                foreach (var key in _devicesCache.Keys)
                {
                    _devicesCache[key]?.Close(true, true);
                    _devicesCache[key]?.CloseSomething();
                }
                _devicesCache.Clear();
            }
        }

        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            base.OnPrintTaskBegin(printTask);
        }

        protected override PrinterError Send(byte[] data)
        {
            bool flag = UsbDevice.Write(data, 20000);
            if (flag) return PrinterError.NoError;
            else
            {
                return PrinterError.Offlined;
            } 
        }
    }
}
