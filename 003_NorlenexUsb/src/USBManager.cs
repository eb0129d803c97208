using LibUsbDotNet.LibUsb;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace norlenex.USB.Driver.Basic
{
    /// <summary>
    /// Reports the supported USB printers: once the first DeviceInserted handler is added, every
    /// supported device already present (through libusb, as SyncUsbDevice opens them), then the
    /// ones LinuxUsbWatcher sees plugged in or out. VendorId and ProductId are given as four hex
    /// digits ("0483"), the form the recognizers use; Name is the device node and keys the device.
    /// Events are raised on a background thread.
    /// </summary>
    public class USBManager : IDisposable
    {
        private readonly object _sync = new object();
        /// <summary>Supported devices, PID to VID.</summary>
        private readonly Dictionary<string, string> _supportedDevices;
        private readonly Dictionary<string, UsbDeviceInfo> _devices = new Dictionary<string, UsbDeviceInfo>();
        private EventHandler<UsbDeviceInfo> _deviceInserted;
        private LinuxUsbWatcher _watcher;
        private bool _started;

        public USBManager(string serviceName, Dictionary<string, string> supportedDevices)
        {
            ServiceName = serviceName;
            _supportedDevices = supportedDevices ?? new Dictionary<string, string>();
        }

        /// <summary>The system driver the printers use on Windows (usbprint); not used on Linux.</summary>
        public string ServiceName { get; }

        public event EventHandler<UsbDeviceInfo> DeviceInserted
        {
            add
            {
                _deviceInserted += value;
                Start();
            }
            remove { _deviceInserted -= value; }
        }

        public event EventHandler<UsbDeviceInfo> DeviceRemoved;

        private void Start()
        {
            lock (_sync)
            {
                if (_started)
                {
                    return;
                }
                _started = true;
            }
            Task.Run(() =>
            {
                try
                {
                    using (var context = new UsbContext())
                    {
                        foreach (var device in context.List())
                        {
                            OnInserted(new UsbDeviceInfo
                            {
                                VendorId = device.VendorId.ToString("X4"),
                                ProductId = device.ProductId.ToString("X4"),
                                BusNumber = device.BusNumber,
                                DeviceNumber = device.Address,
                                DevicePath = $"/dev/bus/usb/{device.BusNumber:D3}/{device.Address:D3}",
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"USBManager: {ex}");
                }
                _watcher = new LinuxUsbWatcher();
                _watcher.DeviceAdded += (s, e) => OnInserted(FromWatcher(e.DeviceInfo));
                _watcher.DeviceRemoved += (s, e) => OnRemoved(FromWatcher(e.DeviceInfo));
                _watcher.ErrorOccurred += (s, ex) => Log.Error($"USBManager: {ex.Message}");
                _watcher.Start();
            });
        }

        /// <summary>The watcher gives the ids as decimal text.</summary>
        private static UsbDeviceInfo FromWatcher(UsbDeviceInfo info)
        {
            if (info == null || !int.TryParse(info.VendorId, out int vid) || !int.TryParse(info.ProductId, out int pid))
            {
                return null;
            }
            info.VendorId = vid.ToString("X4");
            info.ProductId = pid.ToString("X4");
            // A removal the watcher did not see added carries only bus and device numbers.
            if (string.IsNullOrEmpty(info.DevicePath) && info.BusNumber > 0 && info.DeviceNumber > 0)
            {
                info.DevicePath = $"/dev/bus/usb/{info.BusNumber:D3}/{info.DeviceNumber:D3}";
            }
            return info;
        }

        private bool IsSupported(UsbDeviceInfo info)
        {
            return info != null && !string.IsNullOrEmpty(info.DevicePath)
                && _supportedDevices.TryGetValue(info.ProductId, out string vid)
                && string.Equals(vid, info.VendorId, StringComparison.OrdinalIgnoreCase);
        }

        private void OnInserted(UsbDeviceInfo info)
        {
            if (!IsSupported(info))
            {
                return;
            }
            info.Name = info.DevicePath;
            lock (_sync)
            {
                if (_devices.ContainsKey(info.Name))
                {
                    return;
                }
                _devices[info.Name] = info;
            }
            _deviceInserted?.Invoke(this, info);
        }

        private void OnRemoved(UsbDeviceInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.DevicePath))
            {
                return;
            }
            UsbDeviceInfo known;
            lock (_sync)
            {
                if (!_devices.TryGetValue(info.DevicePath, out known))
                {
                    return;
                }
                _devices.Remove(info.DevicePath);
            }
            DeviceRemoved?.Invoke(this, known);
        }

        public void Dispose()
        {
            _watcher?.Dispose();
        }
    }
}
