/*
 * Talks to a device path with raw Win32 overlapped I/O through P/Invoke, so each Write and Read is
 * limited by a timeout. Open calls CreateFile only when the current handle is not usable. Write
 * and Read each open on demand, create a manual-reset event, issue WriteFile or ReadFile, and wait
 * on the event with WaitForSingleObject; on timeout they cancel the pending request with CancelIo.
 * WriteAndRead chains a write and a read, and ClearReadChannel drains the device by reading until
 * a read returns nothing. Close, Dispose and the finalizer all close the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Win32.SafeHandles;

namespace norlenex.USB
{
    /// <summary>
    /// 支持超时和重连
    /// </summary>
    public class TimeoutUSBDevice : IUsbDevice, IDisposable
    {
        /// <summary>
        /// Dispose自动调用
        /// </summary>
        ~TimeoutUSBDevice()
        {
            // Close calls Dispose, which closes the handle if it is still open.
            Close();
        }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path { get; protected set; }
        /// <summary>
        /// 查找 USB 设备对应的磁盘的设备ID
        /// 例如：\\.\PHYSICALDRIVE2
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// 判断设备是否已经打开
        /// </summary>
        public bool IsOpened
        {
            get
            {
                // The open state comes only from the handle: null, invalid or closed all count as
                // not open.
                if (_hUsb == null) return false;
                if (_hUsb.IsInvalid) return false;
                if (_hUsb.IsClosed) return false;
                return true;
            }
        }
        private int _readbufferSize = 1024;
        /// <summary>
        /// 缓冲区长度
        /// </summary>
        public int ReadBufferSize
        {
            get
            {
                // Clamped to at least 1, so a stored 0 or -5 becomes 1 and a read buffer is never
                // zero-length.
                if (_readbufferSize < 1) _readbufferSize = 1;
                return _readbufferSize;
            }
            set
            {
                _readbufferSize = value;
                if (_readbufferSize < 1) _readbufferSize = 1;
            }
        }

        #region API引用定义

        /// <summary>
        /// Handle opened with FILE_FLAG_OVERLAPPED, so every ReadFile and WriteFile on it needs a
        /// NativeOverlapped with an event to wait on.
        /// </summary>
        protected SafeFileHandle _hUsb;
        protected const Int32 NULL = 0;
        protected const int TRUE = 1;
        protected const int FALSE = 0;
        protected const int INVALID_HANDLE_VALUE = -1;
        protected const UInt32 GENERIC_READ = 0x80000000;
        protected const UInt32 GENERIC_WRITE = 0x40000000;
        protected const UInt32 OPEN_EXISTING = 3;
        protected const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        protected const uint ERROR_IO_PENDING = 997;
        protected const UInt32 ERROR_IO_INCOMPLETE = 996;
        protected const UInt32 ERROR_OPERATION_ABORTED = 995;
        protected const UInt32 WAIT_FAILED = 0xFFFFFFFF;
        protected const UInt32 WAIT_OBJECT_0 = 0x00000000;
        protected const UInt32 WAIT_TIMEOUT = 0x00000102;
        public const UInt32 INFINITE = 0xFFFFFFFF;

        /// <summary>
        /// SetLastError = true on these imports is what lets Marshal.GetLastWin32Error read the
        /// error codes after WriteFile, ReadFile and GetOverlappedResult.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern SafeFileHandle CreateFile(String lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode,
            IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("kernel32.dll", EntryPoint = "RtlSecureZeroMemory", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern IntPtr SecureZeroMemory(IntPtr ptr, UInt32 cnt);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern IntPtr CreateEvent(IntPtr lpEventAttributes, [In] bool bManualReset,
                  [In] bool bInitialState, string lpName);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern bool WriteFile(SafeHandle hFile, [In] byte[] lpBuffer, UInt32 nNumberOfBytesToWrite,
            IntPtr lpNumberOfBytesWritten, ref NativeOverlapped overlapped);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern bool ReadFile(SafeHandle hFile, [Out] byte[] lpBuffer, UInt32 nNumberOfBytesToRead,
            IntPtr lpNumberOfBytesRead, ref NativeOverlapped overlapped);
        [DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern UInt32 GetLastErrorWin32();
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern bool CloseHandle(IntPtr hObject);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern bool ResetEvent(IntPtr hEvent);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern bool GetOverlappedResult(SafeHandle hFile, ref NativeOverlapped overlapped,
            ref UInt32 numberOfBytesTransferred, bool bWait);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern bool CancelIo(SafeHandle hFile);
        #endregion

        /// <summary>
        /// 有参构造
        /// </summary>
        /// <param name="path">usb路径</param>
        public TimeoutUSBDevice(string path)
        {
            Path = path;
        }
        /// <summary>
        /// Open 打开usb
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            try
            {
                // A usable handle is reused; CreateFile runs only when there is none.
                if (IsOpened) return IsOpened;
                if (string.IsNullOrWhiteSpace(Path)) return false;
                // Share mode 0 asks for exclusive access and OPEN_EXISTING fails if the path does
                // not exist.
                _hUsb = CreateFile(Path, GENERIC_WRITE | GENERIC_READ,//访问权，读还是写，这个参数为0x80000000就是只读，如果为0x40000000就是只写，如果为0xC0000000就是可读可写
                  0,
                     IntPtr.Zero,
                     OPEN_EXISTING,
                     FILE_FLAG_OVERLAPPED,
                     IntPtr.Zero);
                // An invalid handle makes IsOpened false, so both branches return false in that
                // case.
                if (_hUsb.IsInvalid) return IsOpened;
                return IsOpened;
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
                return IsOpened;
            }
        }
        /// <summary>
        /// Close 关闭usb
        /// </summary>
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
            this.Dispose();
        }
        /// <summary>
        /// Dispose USB接口
        /// </summary>
        /// <returns></returns>
        public void Dispose()
        {
            try
            {
                // Closes only a valid handle that is still open, then sets the field to null in
                // every case so IsOpened reports false.
                if (IsOpened) _hUsb.Close();
                _hUsb = null;
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// 获取操作错误提示
        /// </summary>
        /// <returns></returns>
        public string GetLastError()
        {
            return string.Empty;
        }

        /// <summary>
        /// Write 向USB设备发送数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            // A fresh overlapped structure and event are used for each call, so concurrent calls
            // do not share completion state.
            NativeOverlapped ovl = new NativeOverlapped();
            GCHandle pinned = default;
            try
            {
                if (!Open()) return false;
                if (data == null) return false;
                // Pinned until finally: an overlapped write can still read the array after
                // WriteFile returns, and the call itself pins it only while it runs.
                pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
                // Manual-reset, initially unsignaled and unnamed; the system signals it when the
                // overlapped write completes.
                ovl.EventHandle = CreateEvent(IntPtr.Zero, true, false, null);
                UInt32 bytesWritten = 0;
                // The byte count pointer is IntPtr.Zero because the count is taken from
                // GetOverlappedResult; a false return with ERROR_IO_PENDING means the write is
                // queued, and any other error fails at once.
                if (!WriteFile(_hUsb, data, (UInt32)data.Length, IntPtr.Zero, ref ovl))
                {
                    UInt32 errno = (UInt32)Marshal.GetLastWin32Error();
                    if (ERROR_IO_PENDING != errno)
                    {
                        return false;
                    }
                }
                // Waits up to writeTimeOut ms, 10000 by default, for the event to be signaled.
                UInt32 wait_status = WaitForSingleObject(ovl.EventHandle, (uint)writeTimeOut);//等待信号
                switch (wait_status)
                {
                    case WAIT_OBJECT_0:
                        // The event is already signaled, so waiting in GetOverlappedResult returns
                        // immediately with the final status.
                        if (GetOverlappedResult(_hUsb, ref ovl, ref bytesWritten, true)) return true;
                        break;
                    default:
                        // On timeout or wait failure, a non-waiting check catches a write that
                        // finished just after the wait ended.
                        if (GetOverlappedResult(_hUsb, ref ovl, ref bytesWritten, false)) return true;
                        UInt32 errno = (UInt32)Marshal.GetLastWin32Error();
                        // The pending request is cancelled, and the waiting GetOverlappedResult
                        // holds the method until the cancellation has completed, before finally
                        // frees the pinned array and closes the event the system would otherwise
                        // still use.
                        if (CancelIo(_hUsb))
                        {
                            if (!GetOverlappedResult(_hUsb, ref ovl, ref bytesWritten, true))
                            {
                                UInt32 errno2 = (UInt32)Marshal.GetLastWin32Error();
                                if (ERROR_OPERATION_ABORTED == errno2)
                                {
                                }
                            }
                        }
                        break;
                }
                return false;
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
                return false;
            }
            finally
            {
                // Unpinned only after the operation has completed or been cancelled.
                if (pinned.IsAllocated) pinned.Free();
                try
                {
                    if (ovl.EventHandle != IntPtr.Zero)
                    {
                        // The event handle is created per call and closed here on every path.
                        ResetEvent(ovl.EventHandle);
                        CloseHandle(ovl.EventHandle);
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex, "");
                }
            }
        }

        /// <summary>
        /// Read 由USB设备读取数据
        /// </summary>
        /// <returns></returns>
        public byte[] Read(int readTimeOut = 2000)
        {
            NativeOverlapped ovl = new NativeOverlapped();
            GCHandle pinned = default;
            try
            {
                if (!Open()) return null;
                ovl.EventHandle = CreateEvent(IntPtr.Zero, true, false, null);
                UInt32 bytesRead = 0;
                // One call reads at most ReadBufferSize bytes, 1024 by default.
                byte[] buf = new byte[ReadBufferSize];
                // Pinned until finally, because the system fills the array after ReadFile returns
                // while the request is pending.
                pinned = GCHandle.Alloc(buf, GCHandleType.Pinned);
                if (!ReadFile(_hUsb, buf, (UInt32)buf.Length, IntPtr.Zero, ref ovl))
                {
                    UInt32 errno = (UInt32)Marshal.GetLastWin32Error();
                    if (ERROR_IO_PENDING != errno)
                    {
                        return null;
                    }
                }
                UInt32 wait_status = WaitForSingleObject(ovl.EventHandle, (UInt32)readTimeOut);   //参数类型修改
                switch (wait_status)
                {
                    case WAIT_OBJECT_0:
                        if (GetOverlappedResult(_hUsb, ref ovl, ref bytesRead, true))
                        {
                            // Trims to the bytes actually transferred; a 64-byte report gives a
                            // 64-byte array.
                            byte[] temp = new byte[bytesRead];
                            Buffer.BlockCopy(buf, 0, temp, 0, temp.Length);
                            return temp;
                        }
                        break;
                    default:
                        // On timeout, a non-waiting check picks up a read that completed just
                        // after the wait ended.
                        if (GetOverlappedResult(_hUsb, ref ovl, ref bytesRead, false))
                        {
                            byte[] temp = new byte[bytesRead];
                            Buffer.BlockCopy(buf, 0, temp, 0, temp.Length);
                            return temp;
                        }

                        UInt32 errno = (UInt32)Marshal.GetLastWin32Error();
                        // Cancels and then waits for the cancellation so the pinned buffer is no
                        // longer written to when it is freed.
                        if (CancelIo(_hUsb))
                        {
                            if (!GetOverlappedResult(_hUsb, ref ovl, ref bytesRead, true))
                            {
                                UInt32 errno2 = (UInt32)Marshal.GetLastWin32Error();
                                if (ERROR_OPERATION_ABORTED == errno2)
                                {
                                }
                            }
                        }

                        break;
                }
                // Null covers both failure and timeout; callers cannot tell them apart.
                return null;
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
                return null;
            }
            finally
            {
                if (pinned.IsAllocated) pinned.Free();
                try
                {
                    if (ovl.EventHandle != IntPtr.Zero)
                    {
                        ResetEvent(ovl.EventHandle);
                        CloseHandle(ovl.EventHandle);
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex, "");
                }
            }
        }

        /// <summary>
        /// WriteAndRead 写入数据并且读取数据
        /// </summary>
        /// <param name="command">要写入的数据命令</param>
        /// <returns></returns>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 2000)
        {
            try
            {
                if (command == null) return null;
                // The write uses its own default of 10000 ms; readTimeOut applies only to the read
                // that follows.
                bool isWrite = this.Write(command);
                if (!isWrite) return null;
                return this.Read(readTimeOut);
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
                return null;
            }
        }
        /// <summary>
        /// 清除读取通道的缓冲区
        /// </summary>
        /// <returns></returns>
        public void ClearReadChannel()
        {
            try
            {
                byte[] readBuffer = null;
                do
                {
                    // Each read waits up to 100 ms and its data is discarded; since Length >= 0
                    // holds for every array, draining stops only when a read returns null.
                    readBuffer = this.Read(100);
                } while (readBuffer != null && readBuffer.Length >= 0); //清空缓冲区
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }
        /// <summary>
        /// 数据回调
        /// </summary>
        public event USBDataCallbackHandler DataCallback;
        public void CloseSomething()
        {
        }

        #region IUsbDevice 成员

        /// <summary>
        /// SyncReadData and Start are not supported here and always throw.
        /// </summary>
        public byte[] SyncReadData(int readTimeOut = 2000)
        {
            throw new NotSupportedException();
        }

        public void Start()
        {
            throw new NotSupportedException();
        }

        #endregion IUsbDevice 成员
    }
}
