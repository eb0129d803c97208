/*
 * Tracks USB devices on Linux by combining a one-time directory scan with a udev netlink monitor.
 * Start creates the udev context and monitor, fills a concurrent dictionary from /dev/bus/usb
 * using details read from sysfs, then starts a background thread that polls the monitor's
 * descriptor. That thread turns add, remove and change events into dictionary updates and events.
 * The dictionary, the native handles and the cancellation source are shared between the caller's
 * thread and the monitor thread. Stop cancels and joins the thread before Cleanup releases the
 * handles and empties the dictionary, and Dispose goes through Stop.
 */
using norlenex.USB;
using norlenex.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace norlenex.USB
{
    /// <summary>
    /// Device events are raised on the background monitor thread, while ErrorOccurred can also come
    /// from the calling thread during Start or ScanNow, so handlers should not assume any
    /// particular thread.
    /// </summary>
    public class LinuxUsbWatcher : IDisposable
    {
        #region P/Invoke 定义

        // udev库路径 - 在不同发行版可能需要调整
        private const string UDEV_LIBRARY = "libudev.so.1";

        // poll 常量
        private const int POLLIN = 0x0001;

        // USB总线路径
        private const string USB_BUS_PATH = "/dev/bus/usb";

        /// <summary>
        /// Each udev import binds by name in the library named by UDEV_LIBRARY. The string getters
        /// return pointers that belong to the udev device, which is why ProcessUdevEvent copies
        /// them before releasing the device.
        /// </summary>
        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_new();

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_unref(IntPtr udev);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_monitor_new_from_netlink(IntPtr udev, [MarshalAs(UnmanagedType.LPStr)] string name);

        [DllImport(UDEV_LIBRARY)]
        private static extern int udev_monitor_filter_add_match_subsystem_devtype(IntPtr monitor, [MarshalAs(UnmanagedType.LPStr)] string subsystem, [MarshalAs(UnmanagedType.LPStr)] string? devtype);

        [DllImport(UDEV_LIBRARY)]
        private static extern int udev_monitor_enable_receiving(IntPtr monitor);

        [DllImport(UDEV_LIBRARY)]
        private static extern int udev_monitor_get_fd(IntPtr monitor);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_monitor_receive_device(IntPtr monitor);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_monitor_unref(IntPtr monitor);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_unref(IntPtr device);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_action(IntPtr device);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_subsystem(IntPtr device);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_syspath(IntPtr device);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_sysname(IntPtr device);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_devpath(IntPtr device);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_devnode(IntPtr device);

        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_property_value(IntPtr device, [MarshalAs(UnmanagedType.LPStr)] string key);

        #endregion

        #region 字段和属性

        // udev上下文
        private IntPtr _udevContext;
        /// <summary>
        /// Set by InitializeUdev and read by the monitor thread. When Cleanup runs from Stop, it
        /// releases the handle only after StopMonitoringThread has returned.
        /// </summary>
        private IntPtr _udevMonitor;

        // 当前连接的设备集合
        private readonly ConcurrentDictionary<string, UsbDeviceInfo> _connectedDevices = new();

        // 监听线程
        private Thread _monitorThread;
        /// <summary>
        /// A new source is created by every StartMonitoringThread. The thread reads its token once
        /// at start, and Cleanup disposes the source and sets it to null.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        // 释放标志
        private bool _isDisposed;

        // 运行状态
        private bool _isRunning;

        // 事件
        public event EventHandler<UsbDeviceEventArgs>? DeviceAdded;
        /// <summary>
        /// DeviceRemoved carries the entry taken out of the cache, so its fields are those recorded
        /// when the device was added, scanned or changed.
        /// </summary>
        public event EventHandler<UsbDeviceEventArgs> DeviceRemoved;
        /// <summary>
        /// DeviceChanged fires for every change event that yields device info, whether or not the
        /// device was already cached, and it is never paired with DeviceAdded.
        /// </summary>
        public event EventHandler<UsbDeviceEventArgs> DeviceChanged;
        public event EventHandler<Exception>? ErrorOccurred;

        // 轮询超时（毫秒）
        public int PollTimeout { get; set; } = 1000;

        /// <summary>
        /// Exposes the dictionary's Values. When that collection does not cast to
        /// IReadOnlyCollection, an empty array is returned instead.
        /// </summary>
        public IReadOnlyCollection<UsbDeviceInfo> ConnectedDevices => _connectedDevices.Values as IReadOnlyCollection<UsbDeviceInfo> ?? Array.Empty<UsbDeviceInfo>();

        public bool IsRunning => _isRunning;

        #endregion

        #region 构造函数和终结器

        /// <summary>
        /// The constructor acquires nothing on any platform. All native handles are created in
        /// Start, so only Start touches libudev.
        /// </summary>
        public LinuxUsbWatcher()
        {
            // 检查是否为Linux系统
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return;
            }
        }

        /// <summary>
        /// Dispose(false) only sets the disposed flag. Native handles are released only when
        /// Dispose() calls Stop.
        /// </summary>
        ~LinuxUsbWatcher()
        {
            Dispose(false);
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 启动USB监控
        /// </summary>
        public void Start()
        {
            // A second Start while running is ignored. _isRunning is set only after all three
            // steps succeed, so after a failed Start another Start retries from the beginning.
            if (_isRunning)
                return;

            // Receiving is enabled inside InitializeUdev before the scan, so netlink messages
            // arriving during the scan are queued on the monitor socket until the thread reads
            // them.
            try
            {
                // 初始化udev
                InitializeUdev();

                // 扫描现有设备
                ScanExistingDevices();

                // 启动监听线程
                StartMonitoringThread();

                _isRunning = true;
            }
            catch (Exception ex)
            {
                // The error is reported first, then Cleanup frees any handle already created and
                // empties the cache, leaving _isRunning false.
                ErrorOccurred?.Invoke(this, ex);
                Cleanup();
            }
        }

        /// <summary>
        /// 停止USB监控
        /// </summary>
        public void Stop()
        {
            if (!_isRunning)
                return;

            // The thread must end before Cleanup releases the monitor it polls.
            StopMonitoringThread();
            Cleanup();
            _isRunning = false;
        }

        /// <summary>
        /// 手动刷新设备列表
        /// </summary>
        public void ScanNow()
        {
            // Does nothing unless running. A rescan adds devices not yet cached, but it neither
            // removes vanished ones nor raises DeviceAdded.
            if (!_isRunning)
                return;

            ScanExistingDevices();
        }

        /// <summary>
        /// 检查特定设备是否已连接
        /// </summary>
        public bool IsDeviceConnected(int vendorId, int productId)
        {
            // VendorId and ProductId are stored as decimal text of the parsed hex IDs, and the
            // arguments are compared in that form. A vendor 0x04B8 is stored as "1208" and matches
            // a vendorId argument of 0x04B8, which is 1208.
            return _connectedDevices.Values.Any(device =>
                device.VendorId == vendorId.ToString() &&
                device.ProductId == productId.ToString());
        }

        /// <summary>
        /// 获取特定设备信息
        /// </summary>
        public UsbDeviceInfo? FindDevice(int vendorId, int productId)
        {
            // Uses the same decimal-text comparison as IsDeviceConnected. It returns the first
            // match in dictionary order when several devices share the IDs, or null when none
            // does.
            return _connectedDevices.Values.FirstOrDefault(device =>
                device.VendorId == vendorId.ToString() &&
                device.ProductId == productId.ToString());
        }

        #endregion

        #region 私有方法 - udev 初始化

        private void InitializeUdev()
        {
            // 创建udev上下文
            _udevContext = udev_new();
            if (_udevContext == IntPtr.Zero)
            {
                return;
            }

            // 创建监视器
            _udevMonitor = udev_monitor_new_from_netlink(_udevContext, "udev");
            if (_udevMonitor == IntPtr.Zero)
            {
                throw new InvalidOperationException("无法创建 udev 监视器");
            }

            // 只监听USB子系统的add和remove事件
            udev_monitor_filter_add_match_subsystem_devtype(_udevMonitor, "usb", null);
            // Two subsystem filters are added, and udev passes an event that matches either one.
            // ProcessUdevEvent repeats the same check through IsUsbSubsystem.
            udev_monitor_filter_add_match_subsystem_devtype(_udevMonitor, "usb_device", null);

            // 启用接收
            if (udev_monitor_enable_receiving(_udevMonitor) < 0)
            {
                // A negative return means receiving could not be enabled. The exception makes
                // Start run Cleanup, which frees both handles.
                throw new InvalidOperationException("无法启用 udev 监视器");
            }
        }

        #endregion

        #region 私有方法 - 设备扫描
        /// <summary>
        /// Fills the cache from device nodes without raising DeviceAdded. Any exception stops the
        /// walk and is reported through ErrorOccurred, and entries added before it are kept.
        /// </summary>
        private void ScanExistingDevices()
        {
            try
            {
                // 方法1：扫描/dev/bus/usb目录
                if (Directory.Exists(USB_BUS_PATH))
                {
                    var busDirectories = Directory.GetDirectories(USB_BUS_PATH);
                    foreach (var busDir in busDirectories)
                    {
                        // Only numeric bus directories and numeric device files, such as 001/002,
                        // are used, so every other entry is skipped.
                        if (int.TryParse(Path.GetFileName(busDir), out int busNum))
                        {
                            var deviceFiles = Directory.GetFiles(busDir);
                            foreach (var deviceFile in deviceFiles)
                            {
                                var deviceName = Path.GetFileName(deviceFile);
                                if (int.TryParse(deviceName, out int devNum))
                                {
                                    // The path built here, such as /dev/bus/usb/001/002, becomes
                                    // DevicePath and therefore the cache key for scanned devices.
                                    var devicePath = $"{busDir}/{deviceName}";
                                    var deviceInfo = TryGetDeviceInfoFromPath(devicePath);
                                    if (deviceInfo != null)
                                    {
                                        // TryAdd keeps an existing entry under the same key, so a
                                        // rescan never overwrites data recorded by events.
                                        _connectedDevices.TryAdd(deviceInfo.DevicePath, deviceInfo);
                                    }
                                }
                            }
                        }
                    }
                }            
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(this, ex);
            }
        }

        /// <summary>
        /// Returns null on any parse error, on a missing sysfs directory, or when the vendor or
        /// product ID is zero or unreadable.
        /// </summary>
        private UsbDeviceInfo? TryGetDeviceInfoFromPath(string devicePath)
        {
            try
            {
                // 解析路径：/dev/bus/usb/001/001
                var parts = devicePath.Split('/');
                // Example: "/dev/bus/usb/001/002" splits into six parts. Bus is "001", device is
                // "002", and the sysfs directory checked is the one whose busnum and devnum hold 1 and 2.
                if (parts.Length < 4) return null;

                // The last two segments are the bus and device numbers, and int.Parse turns 001
                // into 1. A non-numeric segment throws into the catch and gives null.
                string busNum = parts[parts.Length - 2];
                string devNum = parts[parts.Length - 1];

                // 从sysfs读取设备信息
                string? sysPath = FindSysPath(int.Parse(busNum), int.Parse(devNum));
                if (sysPath == null || !Directory.Exists(sysPath))
                {
                    return null;
                }

                // 读取vendor和product ID
                int vendorId = ReadHexFromFile(Path.Combine(sysPath, "idVendor"));
                int productId = ReadHexFromFile(Path.Combine(sysPath, "idProduct"));
                // Missing text attributes become empty strings rather than null.
                string manufacturer = ReadStringFromFile(Path.Combine(sysPath, "manufacturer"));
                string product = ReadStringFromFile(Path.Combine(sysPath, "product"));
                string serial = ReadStringFromFile(Path.Combine(sysPath, "serial"));

                // A zero ID means idVendor or idProduct was absent or not hex, so the device is
                // not cached.
                if (vendorId == 0 || productId == 0)
                {
                    return null;
                }

                // IDs are stored as decimal strings of the hex values: idVendor 1a86 parses to
                // 6790 and is stored as "6790".
                return new UsbDeviceInfo
                {
                    DevicePath = devicePath,
                    BusNumber = int.Parse(busNum),
                    DeviceNumber = int.Parse(devNum),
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
        /// Searches every entry under /sys/bus/usb/devices in turn, reading up to two files each,
        /// and returns the first directory whose busnum and devnum match. It returns null when the
        /// root is missing or nothing matches.
        /// </summary>
        private string? FindSysPath(int busNum, int devNum)
        {
            const string root = "/sys/bus/usb/devices";
            if (!Directory.Exists(root))
                return null;
            foreach (var dir in Directory.GetDirectories(root))
            {
                // Entries without numeric busnum and devnum files read as empty, fail TryParse and
                // are skipped. The && short-circuits, so devnum is read only when the bus already
                // matches.
                if (int.TryParse(ReadStringFromFile(Path.Combine(dir, "busnum")), out int b) && b == busNum &&
                    int.TryParse(ReadStringFromFile(Path.Combine(dir, "devnum")), out int d) && d == devNum)
                    return dir;
            }
            return null;
        }

        private string ReadStringFromFile(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return string.Empty;
                // Trim drops the trailing newline that sysfs attribute files end with, so a busnum
                // of "1" plus newline parses as 1.
                return File.ReadAllText(path, Encoding.UTF8).Trim();
            }
            catch
            {
                // Any read error becomes an empty string, so callers treat unreadable and absent
                // files the same way.
                return string.Empty;
            }
        }

        private int ReadHexFromFile(string path)
        {
            try
            {
                string content = ReadStringFromFile(path);
                if (string.IsNullOrEmpty(content))
                    return 0;

                // Parses base-16 text, so 04b8 gives 1208. Text that is not hex throws and yields
                // 0, and so does an empty file.
                return Convert.ToInt32(content, 16);
            }
            catch
            {
                return 0;
            }
        }
        #endregion

        #region 私有方法 - 监听线程和事件处理

        private void StartMonitoringThread()
        {
            // A fresh source is created for each start, because Cleanup in Stop or in a failed
            // Start disposed the previous one.
            _cancellationTokenSource = new CancellationTokenSource();
            // A background thread does not keep the process alive, so a watcher that was never
            // stopped does not block exit.
            _monitorThread = new Thread(MonitorThreadProc)
            {
                IsBackground = true,
                Name = "USB Monitor Thread"
            };
            _monitorThread.Start();
        }

        private void StopMonitoringThread()
        {
            _cancellationTokenSource?.Cancel();
            if (_monitorThread != null && _monitorThread.IsAlive)
            {
                // Waits up to 2000 ms, and with the default 1000 ms PollTimeout the loop normally
                // sees cancellation within one poll cycle. Interrupt only takes effect while the
                // thread is blocked in a managed wait such as Thread.Sleep, where it raises
                // ThreadInterruptedException.
                if (!_monitorThread.Join(2000))
                {
                    _monitorThread.Interrupt();
                }
            }
        }

        private void MonitorThreadProc()
        {
            try
            {
                // The descriptor is read once. It stays valid until the monitor is released, which
                // Stop does only after this thread has been stopped.
                int monitorFd = udev_monitor_get_fd(_udevMonitor);
                // The token is captured once and checked at the top of each loop iteration.
                var cancellationToken = _cancellationTokenSource?.Token ?? CancellationToken.None;
                while (!cancellationToken.IsCancellationRequested)
                {
                    // 使用 poll 监听文件描述符
                    pollfd[] fds = new pollfd[1];
                    fds[0].fd = monitorFd;
                    fds[0].events = POLLIN;
                    // PollTimeout is reread on every iteration. poll returns 0 on timeout, after
                    // which the loop only rechecks the token, and a negative timeout makes poll
                    // wait with no limit.
                    int pollResult = poll(fds, 1, PollTimeout);
                    // Only POLLIN readiness triggers a receive. One device is read per wakeup, and
                    // any further queued message keeps the descriptor readable for the next poll.
                    if (pollResult > 0 && (fds[0].revents & POLLIN) != 0)
                    {
                        // 有数据可读，接收事件
                        ProcessUdevEvent();
                    }
                    else if (pollResult < 0)
                    {
                        // poll 出错，短暂等待后重试
                        Thread.Sleep(100);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                // 线程被中断，正常退出
            }
            catch (Exception ex)
            {
                // Any other exception is reported through ErrorOccurred and ends the thread.
                ErrorOccurred?.Invoke(this, ex);
            }
        }

        private void ProcessUdevEvent()
        {
            // receive_device returns a reference that has to be released, and the finally block
            // below does so on every path past the zero check.
            IntPtr device = udev_monitor_receive_device(_udevMonitor);

            if (device == IntPtr.Zero)
                return;

            try
            {
                // 获取事件类型 - 这里返回的是 IntPtr，需要转换
                string? actionPtr = Marshal.PtrToStringAnsi(udev_device_get_action(device));
                // Each string is copied into managed memory before udev_device_unref runs in the
                // finally, because the returned pointers belong to the device.
                string? subsystemPtr = Marshal.PtrToStringAnsi(udev_device_get_subsystem(device));
                string? sysPathPtr = Marshal.PtrToStringAnsi(udev_device_get_syspath(device));

                // Events without an action or a syspath are dropped.
                if (string.IsNullOrEmpty(actionPtr) || string.IsNullOrEmpty(sysPathPtr))
                    return;

                // 验证子系统类型
                if (!IsUsbSubsystem(subsystemPtr))
                    return;

                // Only add, remove and change are handled, and any other action string passes
                // through without effect.
                switch (actionPtr)
                {
                    case "add":
                        {
                            var deviceInfo = GetDeviceInfo(device, sysPathPtr);
                            // TryAdd returns false for a key already present, so a repeated add
                            // for the same device node raises no second DeviceAdded. A null result
                            // from GetDeviceInfo, such as one with no vendor ID, is dropped
                            // silently.
                            if (deviceInfo != null && _connectedDevices.TryAdd(deviceInfo.DevicePath, deviceInfo))
                            {
                                DeviceAdded?.Invoke(this, new UsbDeviceEventArgs(deviceInfo));
                            }
                            break;
                        }
                    // Lookup order is the syspath key first, then the device node key, then a bus
                    // and device number match against every cached entry.
                    case "remove":
                        {
                            // 设备拔出时
                            // 首先尝试使用 sysPath 作为键查找
                            string? devNodePtr = Marshal.PtrToStringAnsi(udev_device_get_devnode(device));
                            // Add, scan and change key entries by device node, and sysPath is
                            // tried as well.
                            if (_connectedDevices.TryRemove(sysPathPtr, out var removedDevice) ||
                                (!string.IsNullOrEmpty(devNodePtr) && _connectedDevices.TryRemove(devNodePtr, out removedDevice)))
                            {
                                DeviceRemoved?.Invoke(this, new UsbDeviceEventArgs(removedDevice));
                            }
                            else
                            {
                                // 备选方案：尝试匹配设备特征
                                var removedDeviceInfo = GetMinimalDeviceInfo(device, sysPathPtr);
                                // The fallback is skipped when GetMinimalDeviceInfo fails or finds
                                // no device number; otherwise the first entry with equal bus and
                                // device numbers is chosen. default yields a pair whose Key is
                                // null, which the next check treats as no match.
                                var match = removedDeviceInfo == null || removedDeviceInfo.DeviceNumber == 0 ? default : _connectedDevices.FirstOrDefault(kv =>
                                    kv.Value.BusNumber == removedDeviceInfo.BusNumber &&
                                    kv.Value.DeviceNumber == removedDeviceInfo.DeviceNumber);
                                // TryRemove can still fail if another thread removed the key after
                                // the search, and then no event fires.
                                if (match.Key != null && _connectedDevices.TryRemove(match.Key, out var matchedDevice))
                                {
                                    DeviceRemoved?.Invoke(this, new UsbDeviceEventArgs(matchedDevice));
                                }
                            }

                            break;
                        }
                    case "change":
                        {
                            // 设备状态变化
                            var changedDeviceInfo = GetDeviceInfo(device, sysPathPtr);
                            // AddOrUpdate inserts or replaces the entry under the device node from
                            // this event, and DeviceChanged fires in both cases.
                            if (changedDeviceInfo != null)
                            {
                                // This entry is keyed by device node, like add and scan.
                                _connectedDevices.AddOrUpdate(changedDeviceInfo.DevicePath, changedDeviceInfo, (key, oldValue) => changedDeviceInfo);
                                DeviceChanged?.Invoke(this, new UsbDeviceEventArgs(changedDeviceInfo));
                            }

                            break;
                        }
                }
            }
            finally
            {
                // Releases the reference from receive_device even when parsing throws, while the
                // strings copied earlier stay usable.
                udev_device_unref(device);
            }
        }

        /// <summary>
        /// 当无法获取设备信息时，返回基本的设备信息
        /// </summary>
        private UsbDeviceInfo? GetMinimalDeviceInfo(IntPtr device, string sysPath)
        {
            // Called only on remove, to find a cached entry by bus and device numbers. Any
            // exception yields null, which skips the fallback match.
            try
            {
                string? vendorIdPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_VENDOR_ID"));
                string? productIdPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_MODEL_ID"));
                string? vendorPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_VENDOR"));
                string? productPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_MODEL"));
                string? serialPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_SERIAL_SHORT"));

                // 尝试获取总线和设备号
                int busNumber = 0;
                int devNumber = 0;

                string? busNumPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "BUSNUM"));
                string? devNumPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "DEVNUM"));

                if (!string.IsNullOrEmpty(busNumPtr))
                {
                    // A failed TryParse sets the out value to 0, which lets the sysname fallback
                    // below fill it in.
                    int.TryParse(busNumPtr, out busNumber);
                }

                if (!string.IsNullOrEmpty(devNumPtr))
                {
                    int.TryParse(devNumPtr, out devNumber);
                }

                // 转换 VID/PID 为数字
                int vendorIdNum = 0;
                int productIdNum = 0;

                if (!string.IsNullOrEmpty(vendorIdPtr))
                {
                    // ID properties are hex text, so 04b8 gives 1208, and invalid text leaves 0.
                    int.TryParse(vendorIdPtr, System.Globalization.NumberStyles.HexNumber, null, out vendorIdNum);
                }

                if (!string.IsNullOrEmpty(productIdPtr))
                {
                    int.TryParse(productIdPtr, System.Globalization.NumberStyles.HexNumber, null, out productIdNum);
                }

                // 尝试从sysPath提取总线和设备号
                string sysName = Path.GetFileName(sysPath);
                if (sysName != null)
                {
                    // For sysname 1-2 this fills bus 1 and, when DEVNUM was missing, device 2. For
                    // 1-1.4 the second part is not an integer, so the device number stays 0 and
                    // the caller skips matching.
                    var pathParts = sysName.Split('-');
                    if (pathParts.Length >= 2)
                    {
                        if (busNumber == 0) int.TryParse(pathParts[0], out busNumber);
                        if (devNumber == 0) int.TryParse(pathParts[1], out devNumber);
                    }
                }

                // DevicePath is empty because this object is only compared by number and never
                // cached. Missing vendor and product names default to Unknown.
                return new UsbDeviceInfo
                {
                    DevicePath = string.Empty,
                    BusNumber = busNumber,
                    DeviceNumber = devNumber,
                    VendorId = vendorIdNum.ToString(),
                    ProductId = productIdNum.ToString(),
                    Manufacturer = vendorPtr ?? "Unknown",
                    Product = productPtr ?? "Unknown",
                    SerialNumber = serialPtr ?? string.Empty
                };
            }
            catch
            {
                return null;
            }
        }

        private bool IsUsbSubsystem(string? subsystem)
        {
            // Exact, case-sensitive comparison with the two subsystems given to the monitor
            // filters, and null returns false.
            return subsystem == "usb" || subsystem == "usb_device";
        }

        /// <summary>
        /// Builds the record for add and change events from udev properties, falling back to sysfs
        /// files. The device node it stores as DevicePath becomes the cache key.
        /// </summary>
        private UsbDeviceInfo? GetDeviceInfo(IntPtr device, string sysPath)
        {
            try
            {
                // 获取USB属性
                string? vendorIdPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_VENDOR_ID"));
                string? productIdPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_MODEL_ID"));
                string? vendorPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_VENDOR"));
                string? productPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_MODEL"));
                string? serialPtr = Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "ID_SERIAL_SHORT"));
                string? devNodePtr = Marshal.PtrToStringAnsi(udev_device_get_devnode(device));

                // 转换 VID/PID 为数字
                if (!int.TryParse(vendorIdPtr, System.Globalization.NumberStyles.HexNumber, null, out int vendorIdNum))
                    vendorIdNum = 0;
                // int.TryParse on a null string returns false, so a missing property gives 0, as
                // does text that is not hex.
                if (!int.TryParse(productIdPtr, System.Globalization.NumberStyles.HexNumber, null, out int productIdNum))
                    productIdNum = 0;

                // 如果属性中没有提到，尝试使用标准方法读取
                if (vendorIdNum == 0 && File.Exists(Path.Combine(sysPath, "idVendor")))
                {
                    // The sysfs fallback runs only when the vendor ID is 0 and idVendor exists,
                    // and it then replaces the product ID too. Names from sysfs fill only the
                    // fields udev left empty.
                    vendorIdNum = ReadHexFromFile(Path.Combine(sysPath, "idVendor"));
                    productIdNum = ReadHexFromFile(Path.Combine(sysPath, "idProduct"));

                    if (string.IsNullOrEmpty(vendorPtr))
                        vendorPtr = ReadStringFromFile(Path.Combine(sysPath, "manufacturer"));
                    if (string.IsNullOrEmpty(productPtr))
                        productPtr = ReadStringFromFile(Path.Combine(sysPath, "product"));
                    if (string.IsNullOrEmpty(serialPtr))
                        serialPtr = ReadStringFromFile(Path.Combine(sysPath, "serial"));
                }

                // Both IDs are required, so an event without them is ignored by add and change.
                if (vendorIdNum == 0 || productIdNum == 0)
                {
                    return null;
                }

                // 获取总线和设备号
                string devicePath = Path.GetFileName(sysPath);
                // A sysname like 1-1.4 splits into 1 and 1.4. A name with no '-', such as usb1,
                // gives one part and returns null.
                var pathParts = devicePath.Split('-');
                if (pathParts.Length < 2)
                {
                    return null;
                }

                // Non-numeric bus text gives bus 0 instead of failing.
                if (!int.TryParse(pathParts[0], out int busNum))
                    busNum = 0;
                // Example: sysname "1-1.4" gives bus 1. The device number comes from the DEVNUM
                // property and is 0 when it is missing.
                if (!int.TryParse(Marshal.PtrToStringAnsi(udev_device_get_property_value(device, "DEVNUM")), out int devNum))
                    devNum = 0;

                // DevicePath is the device node reported by udev, or empty when udev reports none.
                return new UsbDeviceInfo
                {
                    DevicePath = devNodePtr ?? string.Empty,
                    BusNumber = busNum,
                    DeviceNumber = devNum,
                    VendorId = vendorIdNum.ToString(),
                    ProductId = productIdNum.ToString(),
                    Manufacturer = vendorPtr ?? string.Empty,
                    Product = productPtr ?? string.Empty,
                    SerialNumber = serialPtr ?? string.Empty
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The monitor is released before the context it was created from. Each handle is zeroed,
        /// so a second Cleanup skips it.
        /// </summary>
        private void Cleanup()
        {
            // 清理监听器
            if (_udevMonitor != IntPtr.Zero)
            {
                udev_monitor_unref(_udevMonitor);
                _udevMonitor = IntPtr.Zero;
            }

            if (_udevContext != IntPtr.Zero)
            {
                udev_unref(_udevContext);
                _udevContext = IntPtr.Zero;
            }

            _cancellationTokenSource?.Dispose();
            // Setting the source to null lets the next StartMonitoringThread create a new one. The
            // cache is then emptied without DeviceRemoved events, so subscribers see no removals
            // when the watcher stops.
            _cancellationTokenSource = null;

            // 清理设备缓存
            _connectedDevices.Clear();
        }
        #endregion

        #region IDisposable实现

        public void Dispose()
        {
            Dispose(true);
            // Suppresses the finalizer, which would otherwise only set the flag again.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                // Stop returns at once when not running, so disposing an idle watcher only sets
                // the flag.
                Stop();
            }

            _isDisposed = true;
        }

        #endregion

        /// <summary>
        /// 通过 udev 接口读取 USB 设备信息
        /// </summary>
        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_sysattr_value(IntPtr device, [MarshalAs(UnmanagedType.LPStr)] string sysattr);

        /// <summary>
        /// 通过 udev 接口获取设备的父设备 (usb 接口层)
        /// </summary>
        [DllImport(UDEV_LIBRARY)]
        private static extern IntPtr udev_device_get_parent_with_subsystem_devtype(IntPtr device, [MarshalAs(UnmanagedType.LPStr)] string subsystem, [MarshalAs(UnmanagedType.LPStr)] string? devtype);

        // 从libc导入poll函数
        [DllImport("libc")]
        private static extern int poll([In, Out] pollfd[] fds, IntPtr nfds, int timeout);

        /// <summary>
        /// Sequential layout matches the C struct pollfd (int fd, short events, short revents). The
        /// array is marshaled in and out so poll can write revents back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct pollfd
        {
            public int fd;
            public short events;
            public short revents;
        }

        // 从libc导入access函数用于检查文件可访问性
        [DllImport("libc")]
        private static extern int access([MarshalAs(UnmanagedType.LPStr)] string pathname, int mode);
    }
}
