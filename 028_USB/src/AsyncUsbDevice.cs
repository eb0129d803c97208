/*
 * Talks to a device path through a FileStream over a handle opened for overlapped I/O. Reads run
 * on a background thread and are handed back through the shared _buffer field. Open creates the
 * handle and stream, and Write, Read and WriteAndRead call it first, so a handle found closed is
 * reopened on the next call. Read and WriteAndRead clear _buffer, start at most one reader thread
 * through BeginRead, and poll _buffer every 10 ms until RunBeginRead publishes a reply or the
 * timeout passes. Write polls the IAsyncResult of BeginWrite the same way, and Close, Dispose and
 * the finalizer all end in the same teardown.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Utils;

namespace norlenex.USB
{
    /// <summary>
    /// 异步方式操作设备
    /// 
    /// 暂时并不兼容读取不定长数据,所以暂不使用
    /// </summary>
    public class AsyncUsbDevice : IUsbDevice, IDisposable
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const int BUFFERLENGTH = 1024;
        private SafeFileHandle _safeFileHandle;
        private FileStream _fileStream = null;
        /// <summary>
        /// Holds the last reply published by RunBeginRead; null means none has arrived yet, and
        /// Read and WriteAndRead poll it and set it back to null after copying it.
        /// </summary>
        public byte[] _buffer = null;
        private bool _isOpend = false;
        /// <summary>
        /// The reader thread started by BeginRead, kept so that a second read is not started while
        /// one is still blocked in _fileStream.Read.
        /// </summary>
        private Thread _beginReadThread;
        public AsyncUsbDevice(string path)
        {
            this.Path = path;
        }
        /// <summary>
        /// 
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // An open device is reused; if its handle was closed underneath, Close tears down the
            // stream and handle and the method falls through to reopen.
            if (_isOpend)
            {
                if (_safeFileHandle.IsClosed)
                {
                    Close();
                }
                else
                {
                    return true;
                }
            }
            _isOpend = true;
            try
            {
                // Share mode 0 opens the device exclusively, so CreateFile fails while another
                // handle holds it; the flag 0x40000000 equals FILE_FLAG_OVERLAPPED, matching the
                // isAsync true given to the FileStream below.
                _safeFileHandle = Kernel32.CreateFile(this.Path,
                GENERIC_READ | GENERIC_WRITE,
                0,//Kernel32.CreateFile 的参数 lpSecurityAttributes 为 0，这个参数是判断设备的文件描述符是否可根据 handle 进行子进程的继承
                0,
                OPEN_EXISTING,
                0x40000000,
                0);

                if (_safeFileHandle.IsInvalid == false)
                {
                    /*如果文件句柄是无效的,那么因为一些特殊原因,...,导至访问不了该设备,
                       ...,比如设备被其它程序占有了.(我是这样理解的O(∩_∩)O~).
                       */
                    Thread t = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            // Built on a background thread so that Open, polling below, waits at
                            // most 2000 ms for it; if the constructor throws, _fileStream stays
                            // null and Open returns false.
                            _fileStream = new FileStream(_safeFileHandle, FileAccess.ReadWrite, BUFFERLENGTH, true);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    }));
                    t.IsBackground = true;
                    t.Start();
                    // Polls in 10 ms steps, at most 200 sleeps, until the thread has assigned
                    // _fileStream.
                    int maxTimeOut = 2000;
                    int totalTime = 0;
                    int timeout = 10;
                    while (totalTime < maxTimeOut && _fileStream == null)
                    {
                        Thread.Sleep(timeout);
                        totalTime += timeout;
                    }
                    _buffer = null;
                    if (_fileStream != null)
                    {
                        _isOpend = true;
                    }
                    else
                    {
                        _isOpend = false;
                    }
                    return this._isOpend;
                }
                else
                {
                    // An invalid handle, for example when the path does not exist under
                    // OPEN_EXISTING, makes Open return false.
                    this._isOpend = false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetLastError()
        {
            return string.Empty;
        }

        /// <summary>
        /// 需要传递参数
        /// </summary>
        /// <param name="needDisposed"></param>
        /// <param name="isAppExit"></param>
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
            // Both parameters are ignored; closing is the same teardown as Dispose, after which
            // Open can reopen the device.
            Dispose();
        }
        /// <summary>
        /// 同步方式 读取端口数据
        /// 
        /// </summary>
        /// <param name="command"></param>
        /// <param name="readTimeOut">读取端口超时时间</param>
        /// <returns></returns>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 20000)
        {
            // Cleared before writing so that a stale reply cannot be taken as the answer to this
            // command.
            _buffer = null;
            if (!Open()) return null;

            Write(command, 10000);
            BeginRead();
            int totalTime = 0;
            int timeout = 10;
            // Polls _buffer every 10 ms; with the default 20000 ms that is up to 2000 checks
            // before null is returned.
            while (_buffer == null && totalTime < readTimeOut)
            {
                totalTime += timeout;
                Thread.Sleep(timeout);
            }

            if (_buffer != null)
            {
                byte[] newBuffer = new byte[_buffer.Length];
                _buffer.CopyTo(newBuffer, 0);
                _buffer = null;
                return newBuffer;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="readTimeOut"></param>
        /// <returns></returns>
        public byte[] Read(byte[] data, int readTimeOut = 20000)
        {
            Write(data, readTimeOut);
            return Read(readTimeOut);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="readTimeOut"></param>
        /// <returns></returns>
        public byte[] Read(int readTimeOut = 20000)
        {
            // Same wait as WriteAndRead without the write: clears _buffer, ensures the device is
            // open, starts or reuses the reader thread and waits up to readTimeOut.
            _buffer = null;
            if (!Open()) return null;

            BeginRead();
            int totalTime = 0;
            int timeout = 10;
            while (_buffer == null && totalTime < readTimeOut)
            {
                totalTime += timeout;
                Thread.Sleep(timeout);
            }

            if (_buffer != null)
            {
                byte[] newBuffer = new byte[_buffer.Length];
                _buffer.CopyTo(newBuffer, 0);
                _buffer = null;
                return newBuffer;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 数据回调处理
        /// </summary>
        public event USBDataCallbackHandler DataCallback;
        /// <summary>
        /// 异步开始读设备
        /// </summary>
        private void BeginRead()
        {
            // A read still pending from an earlier call delivers the next reply itself.
            if (_beginReadThread != null && _beginReadThread.IsAlive) return;
            // A background thread, so a read blocked on the device does not keep the process alive
            // at exit.
            _beginReadThread = new Thread(new ThreadStart(RunBeginRead));
            _beginReadThread.IsBackground = true;
            _beginReadThread.Start();

        }
        /// <summary>
        /// 
        /// </summary>
        private void RunBeginRead()
        {
            try
            {
				// One read returns whatever the device delivers, up to 1024 bytes, and blocks
				// until data arrives or the stream fails.
				byte[] buffer = new byte[BUFFERLENGTH];
                //开始异步读取
                int length = _fileStream.Read(buffer, 0, buffer.Length);
                // A zero-length read publishes nothing, so waiting callers run into their timeout
                // and get null.
                if (length > 0)
                {
                    byte[] newBuffer = new byte[length];
                    Array.Copy(buffer, newBuffer, length);
                    _buffer = newBuffer;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }
        /// <summary>
        /// 写入数据结束
        /// </summary>
        /// <param name="iResult"></param>
        protected void WriteCompleted(IAsyncResult iResult)
        {
            try
            {
                if (_fileStream != null)
                    _fileStream.EndWrite(iResult);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="writeTimeOut"></param>
        /// <returns></returns>
        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            try
            {
                if (!Open()) return false;
                if (data == null || data.Length == 0) return true;

                if (_fileStream.CanWrite == false)
                {
                    LogUtil.Debug("Can not Write !!!!!!!!!!");
                }
                _fileStream.Flush();
                // WriteCompleted calls EndWrite; Write itself only polls IsCompleted every 10 ms
                // up to writeTimeOut and returns whether the write finished in time, e.g. false
                // after 10000 ms if the device never accepts the data.
                IAsyncResult iResult = _fileStream.BeginWrite(data, 0, data.Length, new AsyncCallback(WriteCompleted), null);

                int totalTime = 0;
                while (!iResult.IsCompleted && totalTime < writeTimeOut)
                {
                    totalTime += 10;
                    Thread.Sleep(10);
                }
                _fileStream.Flush();
                return iResult.IsCompleted;
            }
            catch (Exception ex)
            {
                LogUtil.Debug("write: failed");
                LogUtil.Log(ex, "");
            }
            return false;
        }
        /// <summary>
        /// 清除已读走的数据
        /// </summary>
        public void ClearReadChannel()
        {
            // Keeps reading with a 100 ms timeout and discarding the data; the loop ends only when
            // Read returns null, that is on a timeout or when Open fails.
            byte[] buffer = null;
            do
            {
                buffer = Read(100);
            } while (buffer != null && buffer.Length >= 0);
        }
        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            // Marked closed first so that the next Open rebuilds the handle and stream even if the
            // disposal below throws.
            _isOpend = false;
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.Dispose();
                    _fileStream = null;
                }
                // need to close handle after stream dispose
                if (_safeFileHandle != null && _safeFileHandle.IsClosed == false)
                {
                    _safeFileHandle.Dispose();
                }
            }
            catch (Exception ex)
            {
                _fileStream = null;
                LogUtil.Log(ex, "");
            }
            // Take yourself off the Finalization queue 
            GC.SuppressFinalize(this);
        }
        public void CloseSomething() { }
        ~AsyncUsbDevice()
        {
            Close(false);
        }

        /// <summary>
        /// SyncReadData and Start are not supported here and throw NotSupportedException.
        /// </summary>
        public byte[] SyncReadData(int readTimeOut = 2000)
        {
            throw new NotSupportedException();
        }

        public void Start()
        {
            throw new NotSupportedException();
        }
    }
}
