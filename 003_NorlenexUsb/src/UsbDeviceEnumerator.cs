/*
 * Lists the USB devices attached to a Linux host by four independent routes: libudev, a walk of
 * the sysfs device directory, libusb, and a walk of /dev/bus/usb. Each route builds a list of
 * UsbDeviceInfo records, storing vendor and product IDs as decimal strings. GetConnectedUsbDevices
 * either runs one chosen route or, in Auto mode, tries them in order and stops at the first
 * non-empty result, and the two Find methods filter that result. The udev route shares one udev
 * context, which the constructor creates and Dispose or the finalizer releases, while the libusb
 * route creates and ends its own context on every call. The sysfs and /dev routes use libc
 * directory calls and read attribute files through ReadStringFromFile and ReadHexFromFile, which
 * turn missing or unreadable files into empty strings or zero.
 */
namespace norlenex.USB;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Concurrent;

/// <summary>
/// Holds one native udev handle for its whole lifetime, so instances should be disposed; the other
/// routes keep no native state between calls.
/// </summary>
public class UsbDeviceEnumerator : IDisposable
{
    // Linux libraries constants
    private const string LIBUDEV = "libudev.so.1";
    private const string LIBUSB = "libusb-1.0.so.0";

    // udev handles
    private IntPtr _udevContext;
    /// <summary>
    /// Guards Dispose so the udev context is released at most once, even if Dispose is called
    /// repeatedly or the finalizer runs later.
    /// </summary>
    private bool _disposed = false;

    // udev functions
    [DllImport(LIBUDEV, EntryPoint = "udev_new")]
    private static extern IntPtr udev_new();

    [DllImport(LIBUDEV, EntryPoint = "udev_unref")]
    private static extern void udev_unref(IntPtr udev);

    [DllImport(LIBUDEV, EntryPoint = "udev_enumerate_new")]
    private static extern IntPtr udev_enumerate_new(IntPtr udev);

    [DllImport(LIBUDEV, EntryPoint = "udev_enumerate_add_match_subsystem")]
    private static extern int udev_enumerate_add_match_subsystem(IntPtr enumerate, string subsystem);

    [DllImport(LIBUDEV, EntryPoint = "udev_enumerate_scan_devices")]
    private static extern int udev_enumerate_scan_devices(IntPtr enumerate);

    [DllImport(LIBUDEV, EntryPoint = "udev_enumerate_get_list_entry")]
    private static extern IntPtr udev_enumerate_get_list_entry(IntPtr enumerate);

    /// <summary>
    /// Returns a pointer into memory that belongs to the enumerate object, so callers copy the name
    /// with PtrToStringAnsi before the enumerator is released.
    /// </summary>
    [DllImport(LIBUDEV, EntryPoint = "udev_list_entry_get_name")]
    private static extern IntPtr udev_list_entry_get_name(IntPtr listEntry);

    [DllImport(LIBUDEV, EntryPoint = "udev_list_entry_get_next")]
    private static extern IntPtr udev_list_entry_get_next(IntPtr listEntry);

    [DllImport(LIBUDEV, EntryPoint = "udev_enumerate_unref")]
    private static extern void udev_enumerate_unref(IntPtr enumerate);

    [DllImport(LIBUDEV, EntryPoint = "udev_device_new_from_syspath")]
    private static extern IntPtr udev_device_new_from_syspath(IntPtr udev, string syspath);

    [DllImport(LIBUDEV, EntryPoint = "udev_device_unref")]
    private static extern void udev_device_unref(IntPtr device);

    /// <summary>
    /// Returns zero when the property is absent; Marshal.PtrToStringAnsi maps zero to null, which
    /// callers test with IsNullOrEmpty or replace with a default.
    /// </summary>
    [DllImport(LIBUDEV, EntryPoint = "udev_device_get_property_value")]
    private static extern IntPtr udev_device_get_property_value(IntPtr device, string key);

    [DllImport(LIBUDEV, EntryPoint = "udev_device_get_sysattr_value")]
    private static extern IntPtr udev_device_get_sysattr_value(IntPtr device, string sysattr);

    [DllImport(LIBUDEV, EntryPoint = "udev_device_get_devnode")]
    private static extern IntPtr udev_device_get_devnode(IntPtr device);

    [DllImport(LIBUDEV, EntryPoint = "udev_device_get_parent_with_subsystem_devtype")]
    private static extern IntPtr udev_device_get_parent_with_subsystem_devtype(IntPtr device, string subsystem, string devtype);

    // libusb functions (alternative implementation)
    [DllImport(LIBUSB, EntryPoint = "libusb_init")]
    private static extern IntPtr libusb_init(out IntPtr context);

    [DllImport(LIBUSB, EntryPoint = "libusb_get_device_list")]
    private static extern IntPtr libusb_get_device_list(IntPtr context, out IntPtr list);

    [DllImport(LIBUSB, EntryPoint = "libusb_free_device_list")]
    private static extern void libusb_free_device_list(IntPtr list, int unref_devices);

    /// <summary>
    /// Fills the managed descriptor struct through the out parameter; a nonzero return is treated
    /// as failure.
    /// </summary>
    [DllImport(LIBUSB, EntryPoint = "libusb_get_device_descriptor")]
    private static extern IntPtr libusb_get_device_descriptor(IntPtr device, out UsbDeviceDescriptor descriptor);

    [DllImport(LIBUSB, EntryPoint = "libusb_get_bus_number")]
    private static extern int libusb_get_bus_number(IntPtr device);

    [DllImport(LIBUSB, EntryPoint = "libusb_get_device_address")]
    private static extern int libusb_get_device_address(IntPtr device);

    /// <summary>
    /// A nonzero return means no handle was opened, and the caller then leaves the string fields
    /// empty.
    /// </summary>
    [DllImport(LIBUSB, EntryPoint = "libusb_open")]
    private static extern IntPtr libusb_open(IntPtr device, out IntPtr handle);

    /// <summary>
    /// Writes an ASCII string into data and returns its length, or a negative value on error.
    /// </summary>
    [DllImport(LIBUSB, EntryPoint = "libusb_get_string_descriptor_ascii")]
    private static extern int libusb_get_string_descriptor_ascii(IntPtr handle, byte index, byte[] data, int length);

    [DllImport(LIBUSB, EntryPoint = "libusb_close")]
    private static extern void libusb_close(IntPtr handle);

    [DllImport(LIBUSB, EntryPoint = "libusb_exit")]
    private static extern void libusb_exit(IntPtr context);

    // File system operations
    [DllImport("libc", EntryPoint = "opendir")]
    private static extern IntPtr opendir([MarshalAs(UnmanagedType.LPStr)] string name);

    [DllImport("libc", EntryPoint = "readdir")]
    private static extern IntPtr readdir(IntPtr dirp);

    [DllImport("libc", EntryPoint = "closedir")]
    private static extern int closedir(IntPtr dirp);

    /// <summary>
    /// Called everywhere with mode 0 (F_OK), so it only tests whether the path exists; a result of
    /// 0 means it does.
    /// </summary>
    [DllImport("libc", EntryPoint = "access")]
    private static extern int access([MarshalAs(UnmanagedType.LPStr)] string pathname, int mode);

    [DllImport("libc", EntryPoint = "readlink")]
    private static extern int readlink([MarshalAs(UnmanagedType.LPStr)] string pathname, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buf, int bufsiz);

    // USB device descriptor structure
    [StructLayout(LayoutKind.Sequential)]
    private struct UsbDeviceDescriptor
    {
        /// <summary>
        /// Fields follow the USB device descriptor in wire order, and every ushort falls on an even
        /// offset, so sequential layout adds no padding and the struct spans the 18 bytes libusb
        /// writes.
        /// </summary>
        public byte bLength;
        public byte bDescriptorType;
        public ushort bcdUSB;
        public byte bDeviceClass;
        public byte bDeviceSubClass;
        public byte bDeviceProtocol;
        public byte bMaxPacketSize0;
        /// <summary>
        /// idVendor and idProduct are later stored as decimal strings, so 0x046D becomes "1133".
        /// </summary>
        public ushort idVendor;
        public ushort idProduct;
        public ushort bcdDevice;
        /// <summary>
        /// These three are string-descriptor indexes, not text; zero means the device has no such
        /// string, and GetStringDescriptor checks for that.
        /// </summary>
        public byte iManufacturer;
        public byte iProduct;
        public byte iSerialNumber;
        public byte bNumConfigurations;
    }

    // Directory entry structure
    [StructLayout(LayoutKind.Sequential)]
    private struct dirent
    {
        public long d_ino;
        public long d_off;
        public ushort d_reclen;
        public byte d_type;
        /// <summary>
        /// Only d_name is read by the directory scanners; it is marshalled as a fixed buffer of up
        /// to 256 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string d_name;
    }

    public UsbDeviceEnumerator()
    {
        // Every enumerator and device object in the udev route is created from this context, so it
        // must stay alive until Dispose.
        _udevContext = udev_new();
    }

    /// <summary>
    /// Get USB devices using udev (primary Linux method)
    /// </summary>
    public List<UsbDeviceInfo> GetUsbDevicesByUdev()
    {
        var devices = new List<UsbDeviceInfo>();

        // A zero enumerator means nothing can be scanned; the empty list is returned before the
        // try block, so there is nothing to release.
        var enumerate = udev_enumerate_new(_udevContext);
        if (enumerate == IntPtr.Zero)
            return devices;

        // The finally block releases the enumerator on every exit, including the early return when
        // scanning fails.
        try
        {
            // Filter for USB subsystem
            udev_enumerate_add_match_subsystem(enumerate, "usb");
            // Both filters are set before udev_enumerate_scan_devices, because the scan applies
            // the filters already registered.
            udev_enumerate_add_match_subsystem(enumerate, "usb_device");

            if (udev_enumerate_scan_devices(enumerate) < 0)
                return devices;

            // The list is walked entry by entry until a zero pointer; each entry's name is a sysfs
            // path, which GetDeviceInfoFromSyspath turns into a record or rejects with null.
            var currentEntry = udev_enumerate_get_list_entry(enumerate);

            while (currentEntry != IntPtr.Zero)
            {
                var namePtr = udev_list_entry_get_name(currentEntry);
                // The name is copied to a managed string here because the list memory is released
                // with the enumerator in the finally block.
                var syspath = Marshal.PtrToStringAnsi(namePtr);

                if (!string.IsNullOrEmpty(syspath))
                {
                    var deviceInfo = GetDeviceInfoFromSyspath(syspath);
                    if (deviceInfo != null)
                    {
                        devices.Add(deviceInfo);
                    }
                }

                currentEntry = udev_list_entry_get_next(currentEntry);
            }
        }
        finally
        {
            udev_enumerate_unref(enumerate);
        }

        return devices;
    }

    /// <summary>
    /// Get device information from udev syspath
    /// </summary>
    private UsbDeviceInfo GetDeviceInfoFromSyspath(string syspath)
    {
        // The device object is released in the finally block, so every string read from it is
        // copied into managed memory before the method returns.
        var device = udev_device_new_from_syspath(_udevContext, syspath);
        if (device == IntPtr.Zero)
            return null;

        try
        {
            // Get USB vendor and product IDs
            var vendorIdPtr = udev_device_get_property_value(device, "ID_VENDOR_ID");
            var productIdPtr = udev_device_get_property_value(device, "ID_MODEL_ID");

            var vendorId = Marshal.PtrToStringAnsi(vendorIdPtr);
            var productId = Marshal.PtrToStringAnsi(productIdPtr);

            // Skip if no vendor/product info (likely not a real USB device)
            if (string.IsNullOrEmpty(vendorId) || string.IsNullOrEmpty(productId))
                return null;

            // Parse hex values
            if (!int.TryParse(vendorId, System.Globalization.NumberStyles.HexNumber, null, out int vendorIdInt))
                return null;
            // Both IDs are parsed as hex and later stored in decimal, so "046d" becomes 1133 and
            // then "1133"; a value that is not hex rejects the whole device.
            if (!int.TryParse(productId, System.Globalization.NumberStyles.HexNumber, null, out int productIdInt))
                return null;

            // Get additional device information
            var manufacturer = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_VENDOR"));
            var product = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_MODEL"));
            var serial = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_SERIAL_SHORT"));
            // devnode may be null for a device with no node; it becomes an empty DevicePath below.
            var devnode = Marshal.PtrToStringAnsi(udev_device_get_devnode(device));

            // Get bus and device numbers from sysfs
            var busNumPtr = udev_device_get_property_value(device, "BUSNUM");
            var devNumPtr = udev_device_get_property_value(device, "DEVNUM");

            string busNum = Marshal.PtrToStringAnsi(busNumPtr);
            string devNum = Marshal.PtrToStringAnsi(devNumPtr);

            // Bus and device numbers stay 0 when BUSNUM or DEVNUM is missing or not an integer;
            // TryParse also writes 0 when it fails.
            int busNumber = 0, deviceNumber = 0;
            if (!string.IsNullOrEmpty(busNum))
                int.TryParse(busNum, out busNumber);
            if (!string.IsNullOrEmpty(devNum))
                int.TryParse(devNum, out deviceNumber);

            // Try alternative methods if primary ones failed
            if (string.IsNullOrEmpty(manufacturer))
            {
                // Try to read from parent USB device
                var parent = udev_device_get_parent_with_subsystem_devtype(device, "usb", "usb_device");
                if (parent != IntPtr.Zero)
                {
                    // Only when ID_VENDOR is missing are all three strings replaced from the
                    // nearest usb_device ancestor's sysfs attributes, so a product or serial
                    // already read is overwritten even if the parent lacks that attribute.
                    manufacturer = Marshal.PtrToStringAnsi(udev_device_get_sysattr_value(parent, "manufacturer"));
                    product = Marshal.PtrToStringAnsi(udev_device_get_sysattr_value(parent, "product"));
                    serial = Marshal.PtrToStringAnsi(udev_device_get_sysattr_value(parent, "serial"));
                }
            }

            // Null strings are replaced so that no text field is null: empty for path and serial,
            // and "Unknown" for manufacturer and product.
            return new UsbDeviceInfo
            {
                DevicePath = devnode ?? string.Empty,
                BusNumber = busNumber,
                DeviceNumber = deviceNumber,
                VendorId = vendorIdInt.ToString(),
                ProductId = productIdInt.ToString(),
                Manufacturer = manufacturer ?? "Unknown",
                Product = product ?? "Unknown",
                SerialNumber = serial ?? string.Empty
            };
        }
        finally
        {
            udev_device_unref(device);
        }
    }

    /// <summary>
    /// Scan USB devices using sysfs directly
    /// </summary>
    public List<UsbDeviceInfo> GetUsbDevicesBySysFs()
    {
        var devices = new List<UsbDeviceInfo>();
        string usbDevicesPath = "/sys/bus/usb/devices";

        // opendir returns zero when the directory is missing or unreadable, which gives an empty
        // result.
        var dir = opendir(usbDevicesPath);
        if (dir == IntPtr.Zero)
            return devices;

        try
        {
            IntPtr entry;
            // readdir returns zero at the end of the directory; each entry is copied into a dirent
            // struct before its name is read.
            while ((entry = readdir(dir)) != IntPtr.Zero)
            {
                var dirent = Marshal.PtrToStructure<dirent>(entry);
                string dirName = dirent.d_name;

                // Skip . and .. directories
                if (dirName == "." || dirName == "..")
                    continue;

                // Look for USB device directories (e.g., 1-1, 1-1.1, etc.)
                if (IsUsbDeviceDirectory(dirName))
                {
                    // The bare directory name is passed separately because ParseBusAndDevice
                    // derives the bus and device numbers from it.
                    string devicePath = Path.Combine(usbDevicesPath, dirName);
                    var deviceInfo = GetUsbDeviceInfoFromSysFs(devicePath, dirName);

                    if (deviceInfo != null)
                    {
                        devices.Add(deviceInfo);
                    }
                }
            }
        }
        finally
        {
            // closedir runs on every exit path, including an exception thrown while a device is
            // read.
            closedir(dir);
        }

        return devices;
    }

    /// <summary>
    /// Check if directory represents a USB device
    /// </summary>
    private bool IsUsbDeviceDirectory(string dirName)
    {
        // USB device directories typically have format like: 1-1, 1-1.1, bus-port
        return (dirName.Contains('-') || dirName.StartsWith("usb")) &&
               access(Path.Combine("/sys/bus/usb/devices", dirName, "idVendor"), 0) == 0;
    }

    /// <summary>
    /// Get USB device information from sysfs
    /// </summary>
    private UsbDeviceInfo GetUsbDeviceInfoFromSysFs(string devicePath, string deviceName)
    {
        // Any exception while reading makes this device yield null instead of ending the whole
        // directory scan.
        try
        {
            // Read vendor and product IDs
            string vendorPath = Path.Combine(devicePath, "idVendor");
            string productPath = Path.Combine(devicePath, "idProduct");

            int vendorId = ReadHexFromFile(vendorPath);
            int productId = ReadHexFromFile(productPath);

            // ReadHexFromFile returns 0 for a missing, empty or non-hex file, so a zero ID counts
            // as no ID and the entry is skipped.
            if (vendorId == 0 || productId == 0)
                return null;

            // Read additional device information
            string manufacturer = ReadStringFromFile(Path.Combine(devicePath, "manufacturer"));
            string product = ReadStringFromFile(Path.Combine(devicePath, "product"));
            // Missing string attributes stay empty here, unlike the udev route, which substitutes
            // "Unknown".
            string serial = ReadStringFromFile(Path.Combine(devicePath, "serial"));

            // Parse bus and device numbers from directory name (format: bus-device)
            int busNumber = 0, deviceNumber = 0;
            // For "1-1.2" this gives bus 1 and device 1, the first port number and not the kernel
            // device number; for "usb1" it gives bus 1 and device 0.
            ParseBusAndDevice(deviceName, ref busNumber, ref deviceNumber);

            // Try to find device node
            string devicePath_node = FindDeviceNode(devicePath);

            return new UsbDeviceInfo
            {
                DevicePath = devicePath_node,
                BusNumber = busNumber,
                DeviceNumber = deviceNumber,
                VendorId = vendorId.ToString(),
                ProductId = productId.ToString(),
                Manufacturer = manufacturer,
                Product = product,
                SerialNumber = serial
            };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Parse bus and device number from sysfs directory name
    /// </summary>
    private void ParseBusAndDevice(string deviceName, ref int busNumber, ref int deviceNumber)
    {
        // Format is usually like: 1-1 or 1-1.2 or usb1/1-1
        string[] parts = deviceName.Split('-');
        // Split always returns at least one element, so parts[0] exists even for a name without
        // '-'.
        if (parts.Length >= 1)
        {
            if (parts[0].StartsWith("usb"))
            {
                // Substring(3) drops the "usb" prefix, so "usb2" yields 2; a remainder that is not
                // numeric leaves busNumber at its incoming value.
                if (int.TryParse(parts[0].Substring(3), out int bus))
                    busNumber = bus;
            }
            else if (int.TryParse(parts[0], out int busFromName))
            {
                busNumber = busFromName;
            }
        }

        if (parts.Length >= 2)
        {
            // Only the text before the first '.' counts, so "3-4.1.2" gives device 4.
            if (int.TryParse(parts[1].Split('.')[0], out int device))
                deviceNumber = device;
        }
    }

    /// <summary>
    /// Find device node in /dev/bus/usb
    /// </summary>
    private string FindDeviceNode(string devicePath)
    {
        // Try to get device number from sysfs
        string devPath = Path.Combine(devicePath, "dev");
        // Without a dev file the method skips straight to returning an empty string.
        if (access(devPath, 0) == 0)
        {
            string devContent = ReadStringFromFile(devPath).Trim();
            if (!string.IsNullOrEmpty(devContent))
            {
                // The dev file holds two colon-separated numbers; the node path is built from the
                // busnum and devnum files and returned only if it exists.
                string[] parts = devContent.Split(':');
                // The two colon-separated fields are only counted, not parsed; if busnum or devnum
                // fails to parse, control falls through to the empty result.
                if (parts.Length == 2 &&
                    int.TryParse(ReadStringFromFile(Path.Combine(devicePath, "busnum")), out int bus) &&
                    int.TryParse(ReadStringFromFile(Path.Combine(devicePath, "devnum")), out int dev))
                {
                    // D3 pads each number to three digits, so bus 1 and device 5 give
                    // /dev/bus/usb/001/005.
                    string deviceNode = $"/dev/bus/usb/{bus:D3}/{dev:D3}";
                    if (access(deviceNode, 0) == 0)
                        return deviceNode;
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Get USB devices using libusb
    /// </summary>
    public List<UsbDeviceInfo> GetUsbDevicesByLibusb()
    {
        var devices = new List<UsbDeviceInfo>();

        // Each call creates a fresh context; a nonzero return means none was created, so nothing
        // is released.
        if (libusb_init(out IntPtr context) != 0)
            return devices;

        try
        {
            // A negative count means failure; otherwise list is a zero-terminated array of device
            // pointers, which the loop below walks.
            if (libusb_get_device_list(context, out IntPtr list) < 0)
                return devices;

            try
            {
                int index = 0;

                while (true)
                {
                    // Each slot is pointer-sized, so slot n sits at n * IntPtr.Size bytes; with
                    // 8-byte pointers, slot 3 is at offset 24.
                    IntPtr deviceHandle = Marshal.ReadIntPtr(list, index * IntPtr.Size);
                    if (deviceHandle == IntPtr.Zero)
                        break;

                    var deviceInfo = GetDeviceInfoFromLibusb(deviceHandle);
                    if (deviceInfo != null)
                    {
                        devices.Add(deviceInfo);
                    }

                    index++; // Move to next device
                }
            }
            finally
            {
                // Passing 1 also drops the list's reference on each device, so no device pointer
                // may be used after this; it runs before libusb_exit because the list belongs to
                // that context.
                libusb_free_device_list(list, 1);
            }
        }
        finally
        {
            libusb_exit(context);
        }

        return devices;
    }

    /// <summary>
    /// Get device info using libusb
    /// </summary>
    private UsbDeviceInfo GetDeviceInfoFromLibusb(IntPtr device)
    {
        try
        {
            // A nonzero return means the descriptor could not be read, and the device is skipped.
            if (libusb_get_device_descriptor(device, out UsbDeviceDescriptor descriptor) != 0)
                return null;

            int busNumber = libusb_get_bus_number(device);
            int deviceNumber = libusb_get_device_address(device);

            // Try to read strings
            string manufacturer = string.Empty;
            string product = string.Empty;
            string serial = string.Empty;

            // Reading strings needs an open handle; if opening fails, the record is still returned
            // with empty manufacturer, product and serial.
            if (libusb_open(device, out IntPtr handle) == 0)
            {
                try
                {
                    manufacturer = GetStringDescriptor(handle, descriptor.iManufacturer);
                    product = GetStringDescriptor(handle, descriptor.iProduct);
                    serial = GetStringDescriptor(handle, descriptor.iSerialNumber);
                }
                finally
                {
                    // The handle is closed even when a string read throws.
                    libusb_close(handle);
                }
            }

            // The path is built from bus and address without checking that the node exists, unlike
            // FindDeviceNode; bus 2 and address 7 give /dev/bus/usb/002/007.
            return new UsbDeviceInfo
            {
                DevicePath = $"/dev/bus/usb/{busNumber:000}/{deviceNumber:000}",
                BusNumber = busNumber,
                DeviceNumber = deviceNumber,
                VendorId = descriptor.idVendor.ToString(),
                ProductId = descriptor.idProduct.ToString(),
                Manufacturer = manufacturer,
                Product = product,
                SerialNumber = serial
            };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Get string descriptor from USB device
    /// </summary>
    private string GetStringDescriptor(IntPtr handle, byte index)
    {
        // Index 0 means the device has no such string, so no request is sent.
        if (index == 0)
            return string.Empty;

        byte[] buffer = new byte[256];
        // The result is the number of bytes written or a negative libusb error; both zero and
        // negative give an empty string.
        int result = libusb_get_string_descriptor_ascii(handle, index, buffer, buffer.Length);

        if (result > 0)
        {
            return Encoding.ASCII.GetString(buffer, 0, result);
        }

        return string.Empty;
    }

    /// <summary>
    /// Get USB devices using /dev/bus/usb directly
    /// </summary>
    public List<UsbDeviceInfo> GetUsbDevicesByDevBus()
    {
        var devices = new List<UsbDeviceInfo>();

        string usbBusPath = "/dev/bus/usb";
        // A missing tree and an opendir failure both give an empty list.
        if (access(usbBusPath, 0) != 0)
            return devices;

        var dir = opendir(usbBusPath);
        if (dir == IntPtr.Zero)
            return devices;

        try
        {
            IntPtr entry;
            while ((entry = readdir(dir)) != IntPtr.Zero)
            {
                var dirent = Marshal.PtrToStructure<dirent>(entry);
                string dirName = dirent.d_name;

                // Skip . and .. directories
                if (dirName == "." || dirName == "..")
                    continue;

                // Check if it's a bus number (3-digit directory)
                if (int.TryParse(dirName, out int busNumber))
                {
                    // A name like "001" parses to 1, and ScanUsbBusDevices rebuilds the padded
                    // name with D3, so bus directories are expected to have three-digit names.
                    ScanUsbBusDevices(usbBusPath, busNumber, devices);
                }
            }
        }
        finally
        {
            closedir(dir);
        }

        return devices;
    }

    /// <summary>
    /// Scan USB devices in specific bus
    /// </summary>
    private void ScanUsbBusDevices(string basePath, int busNumber, List<UsbDeviceInfo> devices)
    {
        // Bus 1 becomes "/dev/bus/usb/001".
        string busPath = $"{basePath}/{busNumber:D3}";
        var dir = opendir(busPath);

        if (dir == IntPtr.Zero)
            return;

        try
        {
            IntPtr entry;
            while ((entry = readdir(dir)) != IntPtr.Zero)
            {
                var dirent = Marshal.PtrToStructure<dirent>(entry);
                string dirName = dirent.d_name;

                // Skip . and .. directories
                if (dirName == "." || dirName == "..")
                    continue;

                // Check if it's a device number (3-digit directory)
                if (int.TryParse(dirName, out int deviceNumber))
                {
                    // The path keeps the entry's own spelling, such as ".../001/004", while
                    // deviceNumber is its parsed value, 4.
                    string devicePath = $"{busPath}/{dirName}";
                    var deviceInfo = GetDeviceInfoFromDevPath(devicePath, busNumber, deviceNumber);

                    if (deviceInfo != null)
                    {
                        devices.Add(deviceInfo);
                    }
                }
            }
        }
        finally
        {
            closedir(dir);
        }
    }

    /// <summary>
    /// Get device info from /dev/bus/usb path
    /// </summary>
    private UsbDeviceInfo GetDeviceInfoFromDevPath(string devicePath, int busNumber, int deviceNumber)
    {
        // The catch also covers exceptions from the full directory listing inside
        // FindSysfsPathForDevice, turning them into a skipped device.
        try
        {
            // Find corresponding sysfs entry
            string sysfsPath = FindSysfsPathForDevice(busNumber, deviceNumber);
            // A node with no matching sysfs entry is dropped, because vendor and product IDs come
            // only from sysfs.
            if (string.IsNullOrEmpty(sysfsPath))
                return null;

            int vendorId = ReadHexFromFile(Path.Combine(sysfsPath, "idVendor"));
            int productId = ReadHexFromFile(Path.Combine(sysfsPath, "idProduct"));

            if (vendorId == 0 || productId == 0)
                return null;

            // Read additional device information
            string manufacturer = ReadStringFromFile(Path.Combine(sysfsPath, "manufacturer"));
            string product = ReadStringFromFile(Path.Combine(sysfsPath, "product"));
            string serial = ReadStringFromFile(Path.Combine(sysfsPath, "serial"));

            return new UsbDeviceInfo
            {
                DevicePath = devicePath,
                BusNumber = busNumber,
                DeviceNumber = deviceNumber,
                VendorId = vendorId.ToString(),
                ProductId = productId.ToString(),
                Manufacturer = manufacturer,
                Product = product,
                SerialNumber = serial
            };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Find sysfs path for specific device
    /// </summary>
    private string FindSysfsPathForDevice(int busNumber, int deviceNumber)
    {
        // Try direct path first
        string directPath = $"/sys/bus/usb/devices/{busNumber}-{deviceNumber}";
        // A candidate counts only if it holds an idVendor file and its busnum and devnum match;
        // the first match wins, in the order listed.
        if (access(Path.Combine(directPath, "idVendor"), 0) == 0 && MatchesBusAndDevice(directPath, busNumber, deviceNumber))
            return directPath;

        // Try alternative locations
        string[] possiblePaths = {
            $"/sys/bus/usb/devices/usb{busNumber}/{busNumber}-{deviceNumber}",
            $"/sys/class/tty/ttyUSB{deviceNumber}/device/../..",
        };

        foreach (string path in possiblePaths)
        {
            if (access(Path.Combine(path, "idVendor"), 0) == 0 && MatchesBusAndDevice(path, busNumber, deviceNumber))
                return path;
        }

        // As a last resort, every entry under /sys/bus/usb/devices is checked, once for each node
        // found in /dev/bus/usb; Directory.GetFileSystemEntries throws if the directory is
        // missing.
        foreach (string path in Directory.GetFileSystemEntries("/sys/bus/usb/devices"))
        {
            if (access(Path.Combine(path, "idVendor"), 0) == 0 && MatchesBusAndDevice(path, busNumber, deviceNumber))
                return path;
        }

        // Empty means no candidate matched, and the caller then drops the device.
        return string.Empty;
    }

    /// <summary>
    /// Both files must parse as integers and equal the requested numbers; &amp;&amp;
    /// short-circuits, so devnum is read only after busnum matches, and a missing file reads as
    /// empty and fails TryParse.
    /// </summary>
    private bool MatchesBusAndDevice(string path, int busNumber, int deviceNumber)
    {
        return int.TryParse(ReadStringFromFile(Path.Combine(path, "busnum")), out int bus) && bus == busNumber &&
               int.TryParse(ReadStringFromFile(Path.Combine(path, "devnum")), out int dev) && dev == deviceNumber;
    }

    /// <summary>
    /// Read hexadecimal value from file
    /// </summary>
    private int ReadHexFromFile(string path)
    {
        try
        {
            // The existence test and the catch make every failure read as 0: a missing file, empty
            // content, or text that is not hex.
            if (access(path, 0) != 0)
                return 0;

            // Content such as "046d" (already trimmed by ReadStringFromFile) is parsed in base 16,
            // giving 1133.
            string content = ReadStringFromFile(path);
            if (string.IsNullOrEmpty(content))
                return 0;

            // Convert hex string to int
            return Convert.ToInt32(content.Trim(), 16);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Read string from file
    /// </summary>
    private string ReadStringFromFile(string path)
    {
        try
        {
            // The result is trimmed, which removes the trailing newline of sysfs attribute files;
            // any error yields an empty string, never null.
            if (access(path, 0) != 0)
                return string.Empty;

            return File.ReadAllText(path, Encoding.UTF8).Trim();
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Get all connected USB devices using multiple methods
    /// </summary>
    public List<UsbDeviceInfo> GetConnectedUsbDevices(UsbDetectionMethod method = UsbDetectionMethod.Auto)
    {
        // An explicit method returns that route's result even when it is empty; only Auto falls
        // back to other routes.
        switch (method)
        {
            case UsbDetectionMethod.Udev:
                return GetUsbDevicesByUdev();

            case UsbDetectionMethod.SysFs:
                return GetUsbDevicesBySysFs();

            case UsbDetectionMethod.Libusb:
                return GetUsbDevicesByLibusb();

            case UsbDetectionMethod.DevBus:
                return GetUsbDevicesByDevBus();

            case UsbDetectionMethod.Auto:
            default:
                // Try multiple methods in order of preference
                var devices = GetUsbDevicesByUdev();

                // Auto moves to the next route only when the previous one found nothing, so a
                // route that finds some but not all devices ends the search; each fallback
                // enumerates from scratch.
                if (devices.Count == 0)
                {
                    devices = GetUsbDevicesBySysFs();
                }

                if (devices.Count == 0)
                {
                    devices = GetUsbDevicesByLibusb();
                }

                if (devices.Count == 0)
                {
                    devices = GetUsbDevicesByDevBus();
                }

                return devices;
        }
    }

    /// <summary>
    /// Find USB devices by vendor and product ID
    /// </summary>
    public List<UsbDeviceInfo> FindDevicesByVidPid(int vendorId, int productId)
    {
        // Each call enumerates again in Auto mode, so the result reflects the bus at call time.
        var allDevices = GetConnectedUsbDevices();
        var result = new List<UsbDeviceInfo>();

        foreach (var device in allDevices)
        {
            // IDs are compared as decimal strings, matching how every route stores them, so
            // passing 0x046D compares against "1133".
            if (device.VendorId == vendorId.ToString() && device.ProductId == productId.ToString())
            {
                result.Add(device);
            }
        }

        return result;
    }

    /// <summary>
    /// Find USB devices by manufacturer
    /// </summary>
    public List<UsbDeviceInfo> FindDevicesByManufacturer(string manufacturer)
    {
        var allDevices = GetConnectedUsbDevices();
        var result = new List<UsbDeviceInfo>();

        foreach (var device in allDevices)
        {
            // Matching is a case-insensitive substring test: an empty search string matches every
            // device, a null one makes Contains throw, and "unknown" matches udev records whose
            // manufacturer was missing.
            if (device.Manufacturer.Contains(manufacturer, StringComparison.OrdinalIgnoreCase))
            {
                result.Add(device);
            }
        }

        return result;
    }

    #region IDisposable

    /// <summary>
    /// Only the udev context is released, and disposing is not consulted, so the Dispose and
    /// finalizer paths do the same work.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (_udevContext != IntPtr.Zero)
            {
                udev_unref(_udevContext);
                // Zeroing the field records that the context is no longer valid.
                _udevContext = IntPtr.Zero;
            }

            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // The finalizer is skipped because the context has already been released.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the udev context when the caller never disposed the instance.
    /// </summary>
    ~UsbDeviceEnumerator()
    {
        Dispose(false);
    }

    #endregion
}
