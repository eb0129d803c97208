// Stand-in for the LibUsbDotNet 3.x API: only the members 003_NorlenexUsb calls (SyncUsbDevice,
// USBManager). The one device it presents is the StandInPrinter the settings describe.
using System;
using System.Collections.Generic;

namespace LibUsbDotNet
{
    public enum Error
    {
        Success = 0,
        IoError = -1,
        Timeout = -7,
    }

    public class UsbEndpointWriter
    {
        private readonly LibUsb.UsbDevice _device;

        internal UsbEndpointWriter(LibUsb.UsbDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// The timeout is ignored and the full count is reported sent whenever the device is open,
        /// unlike a real bulk transfer, which can time out or send only part.
        /// </summary>
        public Error Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            if (!_device.IsOpen)
            {
                return Error.IoError;
            }
            _device.Printer.Receive(buffer, offset, count);
            transferLength = count;
            return Error.Success;
        }
    }

    public class UsbEndpointReader
    {
        private readonly LibUsb.UsbDevice _device;

        internal UsbEndpointReader(LibUsb.UsbDevice device)
        {
            _device = device;
        }

        public Error Read(byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = _device.IsOpen ? _device.Printer.Send(buffer, timeout) : 0;
            return transferLength > 0 ? Error.Success : Error.Timeout;
        }
    }
}

namespace LibUsbDotNet.Main
{
    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01,
    }

    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81,
    }

    public class UsbDeviceFinder
    {
        public int Vid { get; set; }
        public int Pid { get; set; }
    }
}

namespace LibUsbDotNet.LibUsb
{
    using LibUsbDotNet.Main;

    public class UsbContext : IDisposable
    {
        /// <summary>The devices on the bus: the stand-in printer, if the settings name one.</summary>
        public List<UsbDevice> List()
        {
            var printer = StandInPrinter.Current;
            return printer == null ? new List<UsbDevice>() : new List<UsbDevice> { new UsbDevice(printer) };
        }

        public UsbDevice Find(UsbDeviceFinder finder)
        {
            return List().Find(d => d.VendorId == finder.Vid && d.ProductId == finder.Pid);
        }

        public void Dispose()
        {
        }
    }

    public class UsbDevice : IDisposable
    {
        internal UsbDevice(StandInPrinter printer)
        {
            Printer = printer;
        }

        internal StandInPrinter Printer { get; }
        public int VendorId => Printer.VendorId;
        public int ProductId => Printer.ProductId;
        /// <summary>
        /// Bus number and address are fixed at 1 here rather than read from the bus.
        /// </summary>
        public int BusNumber => 1;
        public int Address => 1;
        public bool IsOpen { get; private set; }

        public void Open() => IsOpen = true;
        public void Close() => IsOpen = false;
        public void Dispose() => IsOpen = false;
        public bool SetAutoDetachKernelDriver(bool autoDetach) => true;
        public bool IsKernelDriverActive(int interfaceNumber) => false;
        public bool DetachKernelDriver(int interfaceNumber) => true;
        public void SetConfiguration(int config) { }
        public bool ClaimInterface(int interfaceId) => IsOpen;
        public bool ReleaseInterface(int interfaceId) => true;
        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID endpoint) => new UsbEndpointWriter(this);
        public UsbEndpointReader OpenEndpointReader(ReadEndpointID endpoint) => new UsbEndpointReader(this);
    }
}
