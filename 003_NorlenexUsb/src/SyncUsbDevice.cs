/*
 * Drives a USB device through LibUsbDotNet, found by vendor and product ids given as hex strings.
 * It offers blocking write, read and write-then-read calls plus a callback-driven receive loop.
 * Each public I/O call first goes through Open, which returns early if the device is already open
 * and otherwise claims interface 0 under _sync. Reads and writes then run on short-lived
 * background threads while the caller polls a shared field (_buffer for reads, _isWriteCompleted
 * for writes) in 10 ms steps until data arrives, the timeout passes or the device is closed. Close
 * cancels both token sources, releases the native device, may dispose the libusb context, and
 * joins worker threads after leaving the lock; once closed with isAppExit set, Open refuses to
 * reopen.
 */
using LibUsbDotNet;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;
using Microsoft.Win32.SafeHandles;
using norlenex.Util;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace norlenex.USB
{
    public class SyncUsbDevice : IUsbDevice, IDisposable
    {
        /// <summary>
        /// Result slot of the most recent read: RunRead stores a trimmed copy here and Read,
        /// WriteAndRead and SyncReadData poll it, copy it and reset it to null.
        /// </summary>
        public byte[] _buffer;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private volatile bool _isOpend;
        private SafeFileHandle _safeFileHandle;
        private Thread _receiveThread;
        private string vid;
        private string pid;
        private UsbContext _context;
        private UsbDevice _device;
        private Thread _writeThread;
        private bool _isWriteCompleted;
        private UsbEndpointReader _reader;
        private UsbEndpointWriter _writer;
        private IAsyncResult _asyncResult;
        private bool _nativeOpened;
        private bool _appExited;
        /// <summary>
        /// Outcome of the last WriteSync: "timeout", "incomplete", "exception", or null after a
        /// full write; Write reads it to choose which failure to log.
        /// </summary>
        private volatile string _lastWriteNote;
        /// <summary>
        /// Bytes of the current write that the device has acknowledged so far, reported in Write's
        /// failure logs.
        /// </summary>
        private volatile int _lastWriteOffset;
        public string Path { get; private set; }
        public string DeviceId { get { return string.Empty; } set { } }
        public event USBDataCallbackHandler DataCallback;
        public bool IsListening { get; protected set; }
        public CancellationTokenSource cts = new CancellationTokenSource();
        private CancellationTokenSource cts_Read = new CancellationTokenSource();
        /// <summary>
        /// Guards opening and releasing the native device and context; the methods whose names end
        /// in Unlocked are called only while it is held.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Pairs _writeThread with _isWriteCompleted so that only the thread of the latest write
        /// can mark a write complete.
        /// </summary>
        private readonly object _writeGate = new object();
        /// <summary>
        /// Bytes handed to one bulk transfer in WriteSync; 12000 bytes go out as 5000, 5000 and
        /// 2000 when each transfer is fully accepted.
        /// </summary>
        private int chunkSize = 5000;
        private Thread _readThread;
        public SyncUsbDevice(string vid, string pid)
        {
            this.vid = vid;
            this.pid = pid;
        }
        public bool Open()
        {
            lock (_sync)
            {
                // An app-exit Close sets this flag for good, so every later Open, and every I/O
                // call through it, fails.
                if (_appExited)
                {
                    Log.Error($"[PrinterUsb][Open失败] 应用已退出 VID={vid} PID={pid}");
                    return false;
                }

                // Already open: keep the claimed interface and endpoints rather than reopening.
                if (_isOpend && _device != null && _device.IsOpen)
                {
                    return true;
                }

                try
                {
                    if (_context == null)
                    {
                        _context = new UsbContext();
                    }

                    // Drops any half-open handle left from an earlier failed or stale open before
                    // searching again; this also clears the cached reader and writer.
                    ReleaseNativeDeviceUnlocked();

                    // Ids are parsed as hex, so "1A86" becomes 6790; a string that is not hex
                    // throws and lands in the catch below, which returns false.
                    var finder = new UsbDeviceFinder()
                    {
                        Vid = Convert.ToInt32(vid, 16),
                        Pid = Convert.ToInt32(pid, 16)
                    };
                    Console.WriteLine("deviceinfo:"+vid+":"+pid);
                    _device = _context.Find(finder);
                    if (_device == null)
                    {
                        try { Log.Error("❌ 设备未找到"); } catch { }
                        Log.Error($"[PrinterUsb][Open失败] libusb 未找到设备 VID={vid} PID={pid}");
                        _isOpend = false;
                        return false;
                    }

                    _device.Open();
                    _nativeOpened = true;
                    // On Linux a kernel driver bound to interfaces 0 to 3 is detached so the claim
                    // can succeed; each detach is recorded so a later write exception can be
                    // tagged as a false unplug.
                    if (OperatingSystem.IsLinux())
                    {
                        try
                        {
                            _device.SetAutoDetachKernelDriver(true);
                            for (int i = 0; i < 4; i++)
                            {
                                try
                                {
                                    if (_device.IsKernelDriverActive(i))
                                    {
                                        _device.DetachKernelDriver(i);
                                        PrinterUsbTrace.MarkKernelDetach(vid, pid, $"interface={i}");
                                    }
                                }
                                catch (Exception ex) { Log.Error($"DetachKernelDriver({i}): {ex.Message}"); }
                            }
                        }
                        catch (Exception ex) { Log.Error($"Error:{ex}"); }
                    }
                    // A failed SetConfiguration is only logged and opening goes on, while a failed
                    // ClaimInterface throws into the catch, which releases the device.
                    try { _device.SetConfiguration(1); } catch (Exception ex) { Log.Error("⚠️ 配置设置失败: " + ex.Message); }
                    _device.ClaimInterface(0);
                    _isOpend = true;
                    // A previous Close leaves both token sources cancelled; fresh ones are made
                    // here so new read threads do not stop at once.
                    EnsureCancellationTokensUnlocked();
                    Log.Info($"[PrinterUsb][Open成功] VID={vid} PID={pid}");
                    return true;
                }
                catch (Exception e)
                {
                    try { Log.Error(e.ToString()); } catch { }
                    Log.Error($"[PrinterUsb][Open失败] VID={vid} PID={pid} {e.GetType().Name}: {e.Message}");
                    ReleaseNativeDeviceUnlocked();
                    _isOpend = false;
                    return false;
                }
            }
        }
        /// <summary>
        /// Searches sysfs for idVendor files containing vid as four lowercase hex digits (0x1A86
        /// gives "1a86"), then matches the sibling idProduct against pid as four uppercase hex
        /// digits or as decimal, ignoring case. For the first match that has a bound driver it runs
        /// the unbind command and returns true without checking that command's result; it returns
        /// false when nothing matches or on any exception.
        /// </summary>
        public bool UnbindKernelDriverViaSystem(int vid, int pid)
        {
            try
            {
                // 查找设备路径（简单方法）
                var procStart = new ProcessStartInfo
                {
                    FileName = "bash",
                    Arguments = $"-c \"find /sys/bus/usb/devices -name idVendor -exec grep -l '{vid:x4}' {{}} \\; 2>/dev/null\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                var proc = new Process { StartInfo = procStart };
                proc.Start();
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                // 解析输出，找到对应设备
                string[] lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    string devicePath = System.IO.Path.GetDirectoryName(line);
                    string productPath = System.IO.Path.Combine(devicePath, "idProduct");

                    if (File.Exists(productPath))
                    {
                        string currentPid = File.ReadAllText(productPath).Trim();
                        if (currentPid.Equals(pid.ToString("X4"), StringComparison.OrdinalIgnoreCase) ||
                            currentPid.Equals(pid.ToString("D"), StringComparison.OrdinalIgnoreCase))
                        {

                            Console.WriteLine($"找到设备路径: {devicePath}");

                            // 获取驱动名称
                            string driverPath = System.IO.Path.Combine(devicePath, "driver");

                            if (Directory.Exists(driverPath))
                            {
                                // The driver entry is a symlink, so the last segment of its target
                                // is the driver's name, and the device directory's own name is the
                                // bus id written to unbind.
                                string driverName = System.IO.Path.GetFileName(new DirectoryInfo(driverPath).LinkTarget);
                                Console.WriteLine($"当前驱动: {driverName}");

                                // 执行解绑
                                string busId = new DirectoryInfo(devicePath).Name;
                                // Both values go into a shell command line, so anything outside
                                // word characters, dots, colons and hyphens makes the method give
                                // up with false.
                                if (!Regex.IsMatch(busId, @"^[\w.:\-]+$") || !Regex.IsMatch(driverName, @"^[\w.:\-]+$"))
                                {
                                    return false;
                                }
                                string unbindCmd = $"echo '{busId}' | sudo tee /sys/bus/usb/drivers/{driverName}/unbind 2>/dev/null";
                                ExecuteCommand(unbindCmd);

                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"系统解绑失败: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Runs cmd through bash -c and blocks until it exits, without reading its output or exit
        /// code.
        /// </summary>
        private void ExecuteCommand(string cmd)
        {
            var proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = $"-c \"{cmd}\"",
                    UseShellExecute = false
                }
            };
            proc.Start();
            proc.WaitForExit();
        }

        public string GetLastError()
        {
            return "";
        }
        /// <summary>
        /// needDisposed or isAppExit also disposes the libusb context, so the next Open builds a
        /// new one. Joining happens after the lock is released and waits up to 2000 ms for each of
        /// the three threads.
        /// </summary>
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
            lock (_sync)
            {
                CancelIoUnlocked();
                ReleaseNativeDeviceUnlocked();
                _isOpend = false;
                if (needDisposed || isAppExit)
                {
                    DisposeContextUnlocked();
                }

                if (isAppExit)
                {
                    _appExited = true;
                }
                else
                {
                    // A plain close leaves fresh token sources in place so the object can be
                    // opened and used again.
                    EnsureCancellationTokensUnlocked();
                }
            }

            JoinIoThreads();
        }

        /// <summary>
        /// Starts reading whether or not the write finished; returns a copy of the first non-empty
        /// packet, or null on timeout or when the device closes while waiting.
        /// </summary>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 20000)
        {
            // Cleared first so a packet left from an earlier call is not taken as this command's
            // reply.
            _buffer = null;
            if (!Open())
                return null;
            Write(command, writeTimeOut: 10000);
            Log.Info("WriteAndRead线程："+Thread.CurrentThread.ManagedThreadId.ToString() + " 写数据" + BitConverter.ToString(command));
            // 方式2：使用异步读取 + 超时等待
            BeginRead(readTimeOut);
            int waited = 0;
            int interval = 10;

            // waited adds 10 per sleep, so it counts intended sleep time, not elapsed time; a
            // closed device (_isOpend false) ends the wait early.
            while (_buffer == null && waited < readTimeOut && _isOpend)
            {
                waited += interval;
                Thread.Sleep(interval);
            }
            if (_buffer != null)
            {
                byte[] data = new byte[_buffer.Length];
                _buffer.CopyTo(data, 0);
                _buffer = null;
                return data;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Same polling as WriteAndRead without the write: null means no packet within readTimeOut
        /// or the device closed.
        /// </summary>
        public byte[] Read(int readTimeOut = 20000)
        {
            _buffer = null;
            if (!Open())
                return null;
            // 方式2：使用异步读取 + 超时等待
            BeginRead(readTimeOut);
            int waited = 0;
            int interval = 10;

            while (_buffer == null && waited < readTimeOut && _isOpend)
            {
                waited += interval;
                Thread.Sleep(interval);
            }
            if (_buffer != null)
            {
                byte[] data = new byte[_buffer.Length];
                _buffer.CopyTo(data, 0);
                _buffer = null;
                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each call starts a new background thread that shares cts_Read's current token and the
        /// _buffer field with any earlier read thread still running.
        /// </summary>
        private void BeginRead(int readTimeOut)
        {
            _readThread = new Thread(() => RunRead(readTimeOut, cts_Read.Token));
            _readThread.Name = "Read Thread";
            _readThread.IsBackground = true;
            _readThread.Start();
        }

        /// <summary>
        /// arg is parsed from its text. If that fails, readTimeOut stays 0 and only one read
        /// attempt is made. Each attempt blocks up to 5000 ms or the time left, whichever is less.
        /// </summary>
        private void RunRead(object arg, CancellationToken token)
        {

            try
            {
                int readTimeOut = 0;
                int.TryParse(arg.ToString(), out readTimeOut);
                byte[] readBytes = new byte[1024];
                int transferred = 0;
                bool shouldRetry = false;
                int waited = 0;
                int retryInterval = 50;
                var readClock = Stopwatch.StartNew();
                do
                {

                    transferred = 0;
                    // The endpoint reader is opened lazily and cached; releasing the device nulls
                    // it, so it is reopened after each reopen.
                    if (_reader == null && _device != null)
                    {
                        _reader = _device.OpenEndpointReader(ReadEndpointID.Ep01);
                    }
                    if (_reader == null)
                    {
                        return;
                    }
                    // Each attempt waits at most 5000 ms and at least 1 ms: with readTimeOut 20000
                    // and 18000 already gone, the attempt gets min(5000, 2000) = 2000 ms.
                    _reader.Read(readBytes, Math.Max(1, Math.Min(5000, readTimeOut - waited)), out transferred);
                    shouldRetry = transferred <= 0;

                    if (shouldRetry)
                    {
                        Thread.Sleep(retryInterval);
                        // waited is taken from the stopwatch, so time spent blocked in Read counts
                        // toward readTimeOut, not just the retry sleeps.
                        waited = (int)readClock.ElapsedMilliseconds;
                    }
                } while (shouldRetry && waited < readTimeOut && !token.IsCancellationRequested && _isOpend);

                // 关键：只复制实际读取的长度
                if (transferred > 0)
                {
                    // The 1024-byte scratch buffer is reused across attempts, so only the
                    // transferred prefix is copied out; packets longer than 1024 bytes are cut by
                    // the read itself.
                    byte[] data = new byte[transferred];
                    Array.Copy(readBytes, data, transferred);
                    _buffer = data;
                }
            }
            catch (Exception ex)
            {
                // Cancelling cts_Read also stops any other read thread sharing this token after
                // its current attempt, until Open or Close makes a new source.
                cts_Read.Cancel();
                Log.Error(ex.ToString());
            }
        }
        private void BeginWrite(byte[] data, int writeTimeOut)
        {
            lock (_writeGate)
            {
                // Reset and the new thread assigned together under _writeGate, so an older write
                // finishing late fails the ownership check in WriteSync.
                _isWriteCompleted = false;
                _writeThread = new Thread(() => WriteSync(data, writeTimeOut));
            }
            _writeThread.Name = "Write Thread";
            _writeThread.IsBackground = true;
            _writeThread.Start();
            
        }
        /// <summary>
        /// Sends data in chunkSize pieces, each a bulk transfer of up to 3000 ms, until all bytes
        /// are acknowledged or the deadline passes.
        /// </summary>
        private void WriteSync(byte[] data, int writeTimeOut)
        {
            try
            {
                if (_writer == null)
                {
                    _writer = _device.OpenEndpointWriter(WriteEndpointID.Ep01);
                }
                // The overall deadline is never below 3000 ms: writeTimeOut 10000 gives 10000 ms,
                // writeTimeOut 1000 gives 3000 ms.
                var deadline = DateTime.UtcNow.AddMilliseconds(Math.Max(writeTimeOut, 3000));
                var offset = 0;
                _lastWriteOffset = 0;
                while (offset < data.Length)
                {
                    if (DateTime.UtcNow > deadline)
                    {
                        _lastWriteOffset = offset;
                        _lastWriteNote = "timeout";
                        Log.Error($"[PrinterUsb][写超时] WriteSync 分片截止 VID={vid} PID={pid} offset={offset}/{data.Length} timeoutMs={writeTimeOut}");
                        return;
                    }

                    int chunkLen = UsbBulkWriteCursor.NextChunkLength(offset, data.Length, chunkSize);
                    if (chunkLen <= 0)
                    {
                        break;
                    }

                    _writer.Write(data, offset, chunkLen, 3000, out int bytesWritten);
                    int next = UsbBulkWriteCursor.Advance(offset, bytesWritten, data.Length);
                    // The device took no bytes: sleep 10 ms and retry the same offset; only the
                    // deadline ends this loop.
                    if (next == offset)
                    {
                        Thread.Sleep(10);
                        continue;
                    }

                    offset = next;
                    _lastWriteOffset = offset;
                }

                if (offset >= data.Length)
                {
                    lock (_writeGate)
                    {
                        // Only the thread that is still the current write marks completion, so a
                        // superseded write cannot satisfy a newer Write's wait.
                        if (_writeThread == Thread.CurrentThread)
                            _isWriteCompleted = true;
                    }
                    _lastWriteNote = null;
                }
                else
                {
                    _lastWriteNote = "incomplete";
                    _lastWriteOffset = offset;
                }
            }
            catch (Exception ex)
            {
                _lastWriteNote = "exception";
                Log.Error(ex.ToString());
                var tag = PrinterUsbTrace.IsRecentKernelDetach(vid, pid, 8000) ? "[PrinterUsb][假拔插]" : "[PrinterUsb][写入失败]";
                Log.Error($"{tag} WriteSync 异常 VID={vid} PID={pid} {ex.GetType().Name}: {ex.Message}");
            }
        }
        /// <summary>
        /// Splits at Length / 2, so a 5-byte array gives 2 and 3 bytes and an empty array gives two
        /// empty arrays; null gives (null, null).
        /// </summary>
        public (byte[] first, byte[] second) SplitHalfFast(byte[] data)
        {
            if (data == null) return (null, null);
            int mid = data.Length / 2;
            int rest = data.Length - mid;
            byte[] first = new byte[mid];
            byte[] second = new byte[rest];
            Array.Copy(data, 0, first, 0, mid);
            Array.Copy(data, mid, second, 0, rest);
            return (first, second);
        }
        /// <summary>
        /// Opens if needed, then blocks while a background thread writes, polling every 10 ms.
        /// Returns true only when WriteSync marked this write complete; null or empty data counts
        /// as success once the device is open.
        /// </summary>
        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            try
            {
                if (!Open())
                {
                    Log.Error($"[PrinterUsb][Open失败] 写入中止：Open 返回 false VID={vid} PID={pid} dataLen={(data != null ? data.Length : 0)}");
                    return false;
                }

                if (data == null || data.Length == 0)
                {
                    return true;
                }

                _lastWriteNote = null;
                BeginWrite(data, writeTimeOut);
                int waited = 0;
                int interval = 10;

                while (!_isWriteCompleted && waited < writeTimeOut && _isOpend)
                {
                    waited += interval;
                    Thread.Sleep(interval);
                }

                if (_isWriteCompleted)
                {
                    return true;
                }

                int len = data.Length;
                var note = _lastWriteNote;
                // Failure is classed by what WriteSync reported and by the wait: a timeout note or
                // the full wait spent with the device still open is logged as a timeout, a closed
                // device or an exception note as removal, anything else as a plain write failure.
                if (string.Equals(note, "timeout", StringComparison.Ordinal) || (waited >= writeTimeOut && _isOpend))
                {
                    Log.Error($"[PrinterUsb][写超时] VID={vid} PID={pid} dataLen={len} offset={_lastWriteOffset} waitedMs={waited} timeoutMs={writeTimeOut} note={note}");
                }
                else if (!_isOpend || string.Equals(note, "exception", StringComparison.Ordinal))
                {
                    var removeTag = PrinterUsbTrace.RemovalTag(vid, pid);
                    Log.Error($"{removeTag} 写入过程中设备已关闭 VID={vid} PID={pid} dataLen={len} offset={_lastWriteOffset} waitedMs={waited} note={note}");
                }
                else
                {
                    Log.Error($"[PrinterUsb][写入失败] VID={vid} PID={pid} dataLen={len} offset={_lastWriteOffset} waitedMs={waited} timeoutMs={writeTimeOut} opened={_isOpend} note={note}");
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Debug("write: failed");
                Log.Error(e.ToString());
                Log.Error($"[PrinterUsb][写入失败] Write 异常 VID={vid} PID={pid} {e.GetType().Name}: {e.Message}");
            }

            return false;
        }
        /// <summary>
        /// Reads with a 100 ms timeout until one comes back null, so it returns only after a 100 ms
        /// window in which no packet arrives. Length is never negative, so any non-null packet
        /// keeps the loop going.
        /// </summary>
        public void ClearReadChannel()
        {
            byte[] b = null;
            do
            {
                b = this.Read(100);
            }
            while (b != null && b.Length >= 0);
        }
        /// <summary>
        /// Disposes the libusb context too, but does not set the app-exit flag, so Open can still
        /// create a new context.
        /// </summary>
        public void Dispose()
        {
            this.Close(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both sources are cancelled; read threads see it only after their current blocking read
        /// returns.
        /// </summary>
        private void CancelIoUnlocked()
        {
            try { cts?.Cancel(); } catch { }

            try { cts_Read?.Cancel(); } catch { }
        }

        private void EnsureCancellationTokensUnlocked()
        {
            if (cts == null || cts.IsCancellationRequested)
                cts = new CancellationTokenSource();
            if (cts_Read == null || cts_Read.IsCancellationRequested)
                cts_Read = new CancellationTokenSource();
        }

        /// <summary>
        /// Fields are cleared before the native calls so that a throwing release or close still
        /// leaves the object marked closed. Interface 0 is released before closing, and each step's
        /// exceptions are swallowed or logged so Dispose is still attempted.
        /// </summary>
        private void ReleaseNativeDeviceUnlocked()
        {
            _reader = null;
            _writer = null;
            var device = _device;
            _device = null;
            _isOpend = false;
            if (device == null)
            {
                _nativeOpened = false;
                return;
            }

            try
            {
                if (_nativeOpened || device.IsOpen)
                {
                    try
                    {
                        if (device.IsOpen)
                            device.ReleaseInterface(0);
                    }
                    catch { }

                    try
                    {
                        if (device.IsOpen)
                            device.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                    }
                }

                try
                {
                    device.Dispose();
                }
                catch { }
            }
            finally
            {
                _nativeOpened = false;
            }
        }

        private void DisposeContextUnlocked()
        {
            var context = _context;
            _context = null;
            if (context == null)
                return;

            try
            {
                context.Dispose();
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Three sequential joins of up to 2000 ms each, so Close can block for about 6 s.
        /// </summary>
        private void JoinIoThreads()
        {
            JoinThread(_readThread);
            JoinThread(_writeThread);
            JoinThread(_receiveThread);
        }

        private static void JoinThread(Thread thread)
        {
            // Skips joining the calling thread, which would otherwise wait the full 2000 ms on
            // itself.
            if (thread == null || !thread.IsAlive || thread == Thread.CurrentThread)
                return;

            thread.Join(2000);
        }

        public void CloseSomething()
        {
        }

        /// <summary>
        /// Like Read with a 2000 ms default, but also passes the copied packet to DataCallback on
        /// the calling thread before returning it.
        /// </summary>
        public byte[] SyncReadData(int readTimeOut = 2000)
        {
            _buffer = null;
            if (!Open())
                return null;
            // 方式2：使用异步读取 + 超时等待
            BeginRead(readTimeOut);
            int waited = 0;
            int interval = 10;
            
            while (_buffer == null && waited < readTimeOut && _isOpend)
            {
                waited += interval;
                Thread.Sleep(interval);
            }
            if (_buffer != null)
            {
                byte[] data = new byte[_buffer.Length];
                _buffer.CopyTo(data, 0);
                if (DataCallback != null)
                {
                    DataCallback.Invoke(data);
                }
                _buffer = null;

                return data;
            }
            else
            {
                return null;
            }
        }
        ~SyncUsbDevice()
        {
            this.Close();
        }
        /// <summary>
        /// Closes without disposing the context, so a later call can reopen the device.
        /// </summary>
        public void Stop()
        {
            IsListening = false;
            Log.Info("usb通信关闭");
            Close();
        }
        /// <summary>
        /// Replaces cts without cancelling the old source; ReceiveData reads the field on each
        /// pass, so it follows the new token. It uses _device as is and does not call Open first.
        /// </summary>
        public void StartRev()
        {
            cts = new CancellationTokenSource();
            _receiveThread = new Thread(ReceiveData);
            _receiveThread.IsBackground = true;
            _receiveThread.Start();
        }
        private void ReceiveData()
        {
            try
            {
                byte[] readBytes = new byte[1024];
                int transferred = 0;
                Log.Info($"----线程开始------");
                // Cancellation is checked only between reads, so a stop takes effect within one
                // 5000 ms read.
                while (!cts.Token.IsCancellationRequested)
                {
                    transferred = 0;
                    if (_reader == null)
                    {
                        // If the device is not open, _device is null and this throws; the catch
                        // logs it and the receive thread ends.
                        _reader = _device.OpenEndpointReader(ReadEndpointID.Ep01);
                    }
                    _reader.Read(readBytes, 5000, out transferred);
                    if (transferred > 0)
                    {
                        // 关键：只复制实际读取的长度
                        byte[] data = new byte[transferred];
                        Array.Copy(readBytes, data, transferred);
                        // 处理数据
                        if (DataCallback != null)
                        {
                            Log.Info("线程："+Thread.CurrentThread.ManagedThreadId.ToString() + "-- 读取到数据------");
                            // Callbacks run on the receive thread, one call per non-empty packet,
                            // with a fresh array each time.
                            DataCallback.Invoke(data);
                        }

                    }
                    else
                    {
                        Log.Info($"----未读取到数据------");
                    }
                }
                Log.Info($"----线程结束------");
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }
        /// <summary>
        /// Cancels the receive loop only while its thread is alive and does not wait for it; the
        /// field is cleared either way.
        /// </summary>
        public void StopRev()
        {
            if (_receiveThread != null)
            {
                try
                {
                    if (_receiveThread.IsAlive)
                    {
                        cts?.Cancel();
                    }
                }
                catch
                {
                    _receiveThread.Join();
                }
                finally
                {
                    _receiveThread = null;
                }
            }
        }
        /// <summary>
        /// Always returns true, whatever the outcome of the underlying close.
        /// </summary>
        public bool Close()
        {
            Close(false);
            return true;
        }
        public void Start()
        {
        }
    }
}
