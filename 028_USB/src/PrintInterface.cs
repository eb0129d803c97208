/*
 * Wraps Win32 file calls that send bytes to and receive bytes from a device path, opening a new
 * handle for every call and closing it before returning. Send_Print_write_Cmd and
 * Send_Print_write_Cmd_SPLIT_1 write synchronously, the second in fixed-size chunks. Send_Data and
 * Recv_Data use overlapped I/O with an event and a pinned buffer, wait for completion up to a
 * timeout, and cancel the operation on a timeout or a failed wait. ReleaseOverlapped frees the pin
 * and the event once the operation has finished or has been cancelled and waited out.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace norlenex.USB
{
    /// <summary>
    /// 底层通讯
    /// </summary>
    public class PrintInterface
    {
        /// <summary>
        /// Read buffer size; PtPrintUsbDevice reads into a buffer of this length.
        /// </summary>
        public const int DEF_READ_BUFFER_LENGTH = 1024;

        protected const int NULL = 0;
        protected const int TRUE = 1;
        protected const int FALSE = 0;

        protected const int INVALID_HANDLE_VALUE = -1;

        protected const uint GENERIC_READ = 0x80000000;
        protected const uint GENERIC_WRITE = 0x40000000;

        protected const uint CREATE_ALWAYS = 2;
        protected const uint OPEN_EXISTING = 3;

        protected const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        protected const uint FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000;
        protected const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        /// <summary>
        /// Win32 error codes read through Marshal.GetLastWin32Error: 997 means an overlapped
        /// operation was queued, 996 that it is still running.
        /// </summary>
        protected const uint ERROR_IO_PENDING = 997;
        protected const uint ERROR_IO_INCOMPLETE = 996;
        protected const uint ERROR_OPERATION_ABORTED = 995;

        /// <summary>
        /// Results of WaitForSingleObject: 0 when the event is signalled, 258 when the timeout
        /// passes, 0xFFFFFFFF on failure.
        /// </summary>
        protected const uint WAIT_FAILED = 0xFFFFFFFF;
        protected const uint WAIT_OBJECT_0 = 0;
        protected const uint WAIT_TIMEOUT = 258;
        public const uint INFINITE = 0xFFFFFFFF;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern SafeFileHandle CreateFile(String lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", EntryPoint = "RtlSecureZeroMemory", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr SecureZeroMemory(IntPtr ptr, uint cnt);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, String lpName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern bool WriteFile(SafeHandle hFile, [In] Byte[] lpBuffer, uint nNumberOfBytesToWrite, IntPtr lpNumberOfBytesWritten, ref NativeOverlapped overlapped);

        /// <summary>
        /// The same WriteFile entry point with a null overlapped pointer, for handles opened
        /// without FILE_FLAG_OVERLAPPED, where the call blocks until the write is done.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern bool WriteFileSync(SafeHandle hFile, [In] Byte[] lpBuffer, uint nNumberOfBytesToWrite, ref Int32 lpNumberOfBytesWritten, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern bool ReadFile(SafeHandle hFile, [Out] Byte[] lpBuffer, uint nNumberOfBytesToRead, IntPtr lpNumberOfBytesRead, ref NativeOverlapped overlapped);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern uint GetLastErrorWin32();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern bool ResetEvent(IntPtr hEvent);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        protected static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]

        protected static extern bool GetOverlappedResult(SafeHandle hFile, ref NativeOverlapped overlapped, ref uint numberOfBytesTransferred, bool bWait);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]

        protected static extern bool CancelIo(SafeHandle hFile);

        public static bool Send_Print_write_Cmd(in byte[] printDoc, string vpath, uint len)
        {
            if (printDoc == null || string.IsNullOrWhiteSpace(vpath)) return false;

            Int32 lpNumberOfBytesWritten = 0;
            bool bRet = false;

            // CREATE_ALWAYS with share mode 0: the path is opened exclusively for this one write
            // and closed right after.
            SafeFileHandle hFile = CreateFile(vpath, GENERIC_READ | GENERIC_WRITE, 0,
                                               IntPtr.Zero, CREATE_ALWAYS, FILE_FLAG_SEQUENTIAL_SCAN | FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
            if (hFile == null || hFile.IsInvalid == true)
            {
                return false;
            }

            // One blocking write of len bytes from the start of printDoc; the method returns
            // WriteFile's success flag.
            bRet = WriteFileSync(hFile, printDoc, len, ref lpNumberOfBytesWritten, IntPtr.Zero);
            hFile.Close();
            return bRet;
        }

        //分包发送
        public static bool Send_Print_write_Cmd_SPLIT_1(byte[] printDoc, string vpath, uint len, uint splitLen, uint theRestLen)
        {
            if (printDoc == null || string.IsNullOrWhiteSpace(vpath)) return false;

            Int32 lpNumberOfBytesWritten = 0;
            bool bRet = false;

            SafeFileHandle hFile = CreateFile(vpath, GENERIC_READ | GENERIC_WRITE, 0,
                                               IntPtr.Zero, CREATE_ALWAYS, FILE_FLAG_SEQUENTIAL_SCAN | FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
            if (hFile == null || hFile.IsInvalid == true)
            {
                return false;
            }

            // The last theRestLen bytes are held back for a separate final write. For len 10,
            // splitLen 4 and theRestLen 4: dataLen 6, times 1, theRest 2, so the writes are 4, 2
            // and 4 bytes.
            int dataLen = (int)(len - theRestLen);
            int times = dataLen / (int)splitLen;
            int theRest = dataLen % (int)splitLen;
            // Runs times + 1 passes so that the last pass can send the partial chunk; that pass
            // breaks at once when dataLen divides evenly.
            for (int i = 0; i < times + 1; i++)
            {
                if (i == times)
                {
                    if (theRest == 0)
                        break;
                    bRet = WriteFileSync(hFile, printDoc, (uint)theRest, ref lpNumberOfBytesWritten, IntPtr.Zero);
                    // GetNextPointer copies the unsent tail into a new array, so each
                    // WriteFileSync starts at index 0 of the remaining data.
                    printDoc = GetNextPointer(printDoc, theRest);
                    break;
                }
                bRet = WriteFileSync(hFile, printDoc, splitLen, ref lpNumberOfBytesWritten, IntPtr.Zero);
                printDoc = GetNextPointer(printDoc, (int)splitLen);
            }

            // Writes the held-back bytes; the method returns this write's result, as bRet is
            // overwritten on each write.
            bRet = WriteFileSync(hFile, printDoc, theRestLen, ref lpNumberOfBytesWritten, IntPtr.Zero);

            hFile.Close();
            return bRet;
        }

        public static bool Send_Data(string vpath, in byte[] sendDatas, uint sendLen, uint timeout)
        {
            if (string.IsNullOrWhiteSpace(vpath) || sendDatas == null) return false;

            // Timeouts under 10 ms are raised to 10 ms.
            timeout = Math.Max(10, timeout);

            // FILE_FLAG_OVERLAPPED makes WriteFile return at once, with completion signalled
            // through the overlapped event.
            SafeFileHandle hFile = CreateFile(vpath, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            if (hFile == null || hFile.IsInvalid == true) return false;

            uint dwRet = 0;

            NativeOverlapped overlapped = new NativeOverlapped();
            // Manual-reset and initially unsignalled, so the wait below returns only once the
            // write completes or the timeout passes.
            overlapped.EventHandle = CreateEvent(IntPtr.Zero, true, false, null);
            // Pinned because the system reads from the array while the write is pending; the pin
            // must stay until the operation has finished.
            GCHandle pinned = GCHandle.Alloc(sendDatas, GCHandleType.Pinned);

            uint dwResult = 0;
            // False with ERROR_IO_PENDING means the write was queued and completes in the
            // background; any other error ends the call.
            bool bRet = WriteFile(hFile, sendDatas, sendLen, IntPtr.Zero, ref overlapped);
            if (bRet == false)
            {
                dwResult = (uint)Marshal.GetLastWin32Error();
                if (ERROR_IO_PENDING != dwResult)
                {
                    ReleaseOverlapped(pinned, overlapped.EventHandle);
                    hFile.Close();
                    return false;
                }
            }

            var result = WAIT_FAILED;
            result = WaitForSingleObject(overlapped.EventHandle, timeout);
            switch (result)
            {
                case WAIT_OBJECT_0:
                    // The event is already set, so waiting here does not block; the call collects
                    // the final status of the write.
                    bRet = GetOverlappedResult(hFile, ref overlapped, ref dwRet, true);
                    if (bRet == false)
                    {
                        dwResult = (uint)Marshal.GetLastWin32Error();
                        ReleaseOverlapped(pinned, overlapped.EventHandle);
                        hFile.Close();
                        return false;
                    }
                    break;
                case WAIT_TIMEOUT:
                    // The write may have completed just after the wait; if so this check succeeds
                    // and the method still returns true.
                    bRet = GetOverlappedResult(hFile, ref overlapped, ref dwRet, false);
                    if (bRet == false)
                    {
                        dwResult = (uint)Marshal.GetLastWin32Error();
                        if (ERROR_IO_INCOMPLETE == dwResult)
                        {
                            // The pending write is cancelled, and the blocking GetOverlappedResult
                            // then waits until the cancellation completes, so the buffer and event
                            // are not released while still in use.
                            bRet = CancelIo(hFile);
                            if (bRet == true)
                            {
                            }
                            else
                                dwResult = (uint)Marshal.GetLastWin32Error();
                            GetOverlappedResult(hFile, ref overlapped, ref dwRet, true);
                        }

                        ReleaseOverlapped(pinned, overlapped.EventHandle);
                        hFile.Close();
                        return false;
                    }
                    break;
                default:
                    {
                        // Any other wait result, such as WAIT_FAILED, cancels and waits out the
                        // operation the same way before returning false.
                        dwResult = (uint)Marshal.GetLastWin32Error();
                        CancelIo(hFile);
                        GetOverlappedResult(hFile, ref overlapped, ref dwRet, true);
                        ReleaseOverlapped(pinned, overlapped.EventHandle);
                        hFile.Close();
                        return false;
                    }
            }

            ReleaseOverlapped(pinned, overlapped.EventHandle);
            hFile.Close();
            return true;
        }

        public static bool Recv_Data(string vpath, out byte[] recvBuffer, uint bufferLen, ref uint pRecvedLen, uint timeout)
        {
            // recvBuffer and pRecvedLen are set before any check, so callers get a zeroed
            // bufferLen-byte array and 0 on an early failure.
            pRecvedLen = 0;
            recvBuffer = new byte[bufferLen];
            if (string.IsNullOrWhiteSpace(vpath)) return false;
            timeout = Math.Max(10, timeout);

            // Same overlapped pattern as Send_Data: exclusive open, manual-reset event, and a
            // pinned buffer that the system fills while the read is pending.
            SafeFileHandle hFile = CreateFile(vpath, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            if (hFile == null || hFile.IsInvalid == true) return false;

            uint dwResult = 0;
            var result = WAIT_FAILED;

            NativeOverlapped overlapped = new NativeOverlapped();
            overlapped.EventHandle = CreateEvent(IntPtr.Zero, true, false, null);
            GCHandle pinned = GCHandle.Alloc(recvBuffer, GCHandleType.Pinned);

            // The read completes when the device delivers data, which may be fewer than bufferLen
            // bytes; pRecvedLen then holds the actual count.
            bool bRet = ReadFile(hFile, recvBuffer, bufferLen, IntPtr.Zero, ref overlapped);
            if (bRet == false)
            {
                dwResult = (uint)Marshal.GetLastWin32Error();
                if (ERROR_IO_PENDING != dwResult)
                {
                    ReleaseOverlapped(pinned, overlapped.EventHandle);
                    hFile.Close();
                    return false;
                }
            }

            result = WaitForSingleObject(overlapped.EventHandle, timeout);
            switch (result)
            {
                case WAIT_OBJECT_0:
                    bRet = GetOverlappedResult(hFile, ref overlapped, ref pRecvedLen, true);
                    if (bRet == false)
                    {
                        dwResult = (uint)Marshal.GetLastWin32Error();
                        ReleaseOverlapped(pinned, overlapped.EventHandle);
                        hFile.Close();
                        return false;
                    }
                    break;
                case WAIT_TIMEOUT:
                    // On timeout the count is checked once without waiting; the cancel path below
                    // can still write a partial count into pRecvedLen although false is returned,
                    // so callers should use it only after true.
                    bRet = GetOverlappedResult(hFile, ref overlapped, ref pRecvedLen, false);
                    if (bRet == false)
                    {
                        dwResult = (uint)Marshal.GetLastWin32Error();
                        if (ERROR_IO_INCOMPLETE == dwResult)
                        {
                            bRet = CancelIo(hFile);
                            if (bRet == true)
                            {
                            }
                            else
                                dwResult = (uint)Marshal.GetLastWin32Error();
                            GetOverlappedResult(hFile, ref overlapped, ref pRecvedLen, true);
                        }

                        ReleaseOverlapped(pinned, overlapped.EventHandle);
                        hFile.Close();
                        return false;
                    }
                    break;
                default:
                    {
                        dwResult = (uint)Marshal.GetLastWin32Error();
                        CancelIo(hFile);
                        GetOverlappedResult(hFile, ref overlapped, ref pRecvedLen, true);
                        ReleaseOverlapped(pinned, overlapped.EventHandle);
                        hFile.Close();
                        return false;
                    }
            }

            ReleaseOverlapped(pinned, overlapped.EventHandle);
            hFile.Close();

            return true;
        }

        /// <summary>
        /// Unpins the buffer and closes the event; callers invoke it only after the overlapped
        /// operation has completed or been cancelled and waited out.
        /// </summary>
        private static void ReleaseOverlapped(GCHandle pinned, IntPtr hEvent)
        {
            pinned.Free();
            CloseHandle(hEvent);
        }

        /// <summary>
        /// Returns a copy of buffer from offset to the end, e.g. offset 4 in a 10-byte array gives
        /// the last 6 bytes.
        /// </summary>
        private static byte[] GetNextPointer(byte[] buffer, int offset)
        {
            byte[] buffer2 = new byte[buffer.Length - offset];
            Array.Copy(buffer, offset, buffer2, 0, buffer2.Length);
            return buffer2;
        }
    }
}
