/*
 * Supplies fixed log prefixes for the printer USB path and remembers the last kernel-driver
 * detach, so a removal seen shortly afterwards can be tagged as a fake unplug. MarkKernelDetach
 * records the device key and tick under a lock and logs a warning. IsRecentKernelDetach and
 * RemovalTag compare a later removal against that record within an 8 second window.
 */
using norlenex.Util;
using System;

namespace norlenex.USB
{
    /// <summary>
    /// 打印机 USB 链路诊断日志（关键字用于 grep）。
    /// </summary>
    public static class PrinterUsbTrace
    {
        public const string EnumOk = "[PrinterUsb][枚举成功]";
        public const string OpenFail = "[PrinterUsb][Open失败]";
        public const string OpenOk = "[PrinterUsb][Open成功]";
        public const string FakeUnplug = "[PrinterUsb][假拔插]";
        public const string WriteTimeout = "[PrinterUsb][写超时]";
        public const string WriteFail = "[PrinterUsb][写入失败]";
        public const string DeviceRemoved = "[PrinterUsb][设备移除]";

        /// <summary>
        /// Guards the key and the tick together, so a reader never pairs one detach's key with
        /// another detach's tick. Only the latest detach is kept, so a second device overwrites the
        /// first.
        /// </summary>
        private static readonly object Sync = new object();
        private static string _lastDetachKey = string.Empty;
        private static long _lastDetachTick;
        private const int FakeUnplugWindowMs = 8000;

        /// <summary>
        /// 04b8 and 0e28 give 04B8_0E28, so case differences in the IDs do not matter.
        /// </summary>
        public static string DeviceKey(string vid, string pid)
        {
            return (vid + "_" + pid).ToUpperInvariant();
        }

        /// <summary>
        /// SDK 刚解绑 Kernel 驱动后记录，用于解释「OPEN 后立刻 Removed」。
        /// </summary>
        public static void MarkKernelDetach(string vid, string pid, string detail)
        {
            lock (Sync)
            {
                _lastDetachKey = DeviceKey(vid, pid);
                _lastDetachTick = Environment.TickCount64;
            }
            Log.Warning("[PrinterUsb][假拔插] 已解绑内核驱动，随后若立刻收到移除/重枚举请按假拔插排查。 VID=" + vid + " PID=" + pid + " " + detail);
        }

        public static bool IsRecentKernelDetach(string vid, string pid, int windowMs = FakeUnplugWindowMs)
        {
            lock (Sync)
            {
                if (string.IsNullOrEmpty(_lastDetachKey) || string.IsNullOrEmpty(vid) || string.IsNullOrEmpty(pid))
                {
                    return false;
                }
                if (!string.Equals(_lastDetachKey, DeviceKey(vid, pid), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                long elapsed = Environment.TickCount64 - _lastDetachTick;
                // A detach at tick 100000 checked at 105000 gives 5000 ms, inside the default 8000
                // ms window. A negative elapsed value returns false.
                return elapsed >= 0 && elapsed <= windowMs;
            }
        }

        /// <summary>解绑后极短时间内拔插 → 假拔插。</summary>
        public static string RemovalTag(string vid, string pid)
        {
            return IsRecentKernelDetach(vid, pid) ? FakeUnplug : DeviceRemoved;
        }
    }
}
