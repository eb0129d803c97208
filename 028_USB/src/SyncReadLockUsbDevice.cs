/*
 * Opens a HID device path for reading and writing and exchanges byte packets with it, with several
 * read paths that all deliver into the shared _buffer field. Open and Start call
 * Kernel32.CreateFile with the overlapped flag, then build a FileStream on a background thread and
 * poll up to two seconds for it to appear. Write runs the stream write on its own thread while the
 * caller polls _isWriteCompleted. Read and SyncReadData start a one-shot read thread, StartRev
 * runs a continuous receive loop that also signals autoResetEvent for WriteAndRead, and Start
 * drives a BeginRead/EndReadCallback chain that feeds DataCallback. Dispose releases the stream
 * and handle and clears the open flag, so the next Open reopens the device.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Threading;
using Utils;

namespace norlenex.USB
{
    /// <summary>
    /// USBHID同步读锁设备类
    /// </summary>
    public class SyncReadLockUsbDevice : IUsbDevice
    {
        #region 宏定义
        /// <summary>
        /// Win32 access and creation values passed to CreateFile; the two access rights are OR'd to
        /// request both, and FILE_FLAG_OVERLAPPED has the same number as GENERIC_WRITE but goes in
        /// the flags argument.
        /// </summary>
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        const uint OPEN_EXISTING = 3;
        #endregion

        /// <summary>
        /// Only stores the path; nothing touches the device until Open or Start is called.
        /// </summary>
        public SyncReadLockUsbDevice(string path)
        {
            Path = path;
        }

        #region 公开属性

        public string Path { get; private set; }

        public string DeviceId { get; set; }
        #endregion

        #region 私有成员
        /// <summary>
        /// Open state for the Open/Write/Read path; Start and Stop track their own state in
        /// IsListening instead.
        /// </summary>
        bool _isOpend = false;
        /// <summary>
        /// 安全句柄
        /// </summary>
        private SafeFileHandle _safeFileHandle;
        /// <summary>
        /// 设备文件流
        /// </summary>
        private FileStream _fileStream;

        /// <summary>
        /// 用于存储数据队列
        /// </summary>
        public byte[] _buffer;

        //异步读线程
        private Thread _readThread;

        //异步写线程                    
        private Thread _writeThread;

        /// <summary>
        /// Cleared by BeginWrite before the write thread starts and set by WriteSync once the write
        /// and flush both return; Write polls it.
        /// </summary>
        private bool _isWriteCompleted;

        private IAsyncResult _asyncResult;

        private Thread _receiveThread;

        /// <summary>
        /// Reset by WriteAndRead before each exchange and set by ReceiveData after every non-empty
        /// read.
        /// </summary>
        private AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        #endregion

        /// <summary>
        /// 打开HID设备
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // An open device is reused unless its handle has been closed underneath it, in which
            // case the old resources are released and the code falls through to reopen.
            if (_isOpend)//避免重复打开
            {
                if (_safeFileHandle.IsClosed)//如果设备被拔出，则句柄已经关闭
                {
                    Close(true);//释放资源
                }
                else
                {
                    return true;
                }
            }
            // The flag is raised before the attempt; each failure path below lowers it again.
            _isOpend = true;
            try
            {
                //打开设备句柄
                _safeFileHandle = Kernel32.CreateFile(Path,
                    GENERIC_READ | GENERIC_WRITE,
                    0,
                    0,
                    OPEN_EXISTING,
                    FILE_FLAG_OVERLAPPED,
                    0);
                if (!_safeFileHandle.IsInvalid)
                {
                    // The FileStream is built on a background thread while this thread polls, so
                    // Open returns within about 2000 ms in 10 ms steps even if construction
                    // stalls.
                    Thread openFSThread = new Thread(() =>
                    {
                        //通过FileStream封装句柄
                        try
                        {
                            // The final true opens the stream in asynchronous mode, which matches
                            // the overlapped handle.
                            _fileStream = new FileStream(_safeFileHandle, FileAccess.ReadWrite, 1024, true);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    });
                    openFSThread.IsBackground = true;
                    openFSThread.Start();
                    int timeOut = 2000;
                    int waited = 0;
                    int interval = 10;
                    while (waited < timeOut && _fileStream == null)
                    {
                        System.Threading.Thread.Sleep(interval);
                        waited += interval;
                    }
                    // Drops any reply left from an earlier exchange.
                    _buffer = null;
                    if (_fileStream != null)
                    {
                        //开始接收数据
                        _isOpend = true;
                    }
                    else
                    {
                        _isOpend = false;
                    }
                    // True only when the stream appeared within the wait.
                    return _isOpend;
                }
                else
                {
                    _isOpend = false;
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return false;
        }

        public string GetLastError()
        {
            // Always returns an empty string.
            return "";
        }

        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
            // Only needDisposed true releases anything; with the defaults this call has no effect.
            if (needDisposed)
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// 写入并读取数据
        /// </summary>
        /// <param name="command">数据</param>
        /// <param name="readTimeOut">超时</param>
        /// <returns>返回读取数据</returns>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 20000)
        {
            // The buffer and event are cleared before writing, so a reply or signal from an
            // earlier call can't satisfy this one.
            _buffer = null;
            autoResetEvent.Reset();
            if (!this.Open())
            {
                return null;
            }
            // The write result isn't checked; the wait below runs regardless.
            this.Write(command, 10000);

            // Only ReceiveData sets this event, so without the StartRev thread the call waits the
            // full readTimeOut and then returns whatever _buffer holds.
            autoResetEvent.WaitOne(readTimeOut);

            if (_buffer != null)
            {
                // The reply is copied and _buffer cleared, so the next call starts empty.
                byte[] reData = new byte[_buffer.Length];
                _buffer.CopyTo(reData, 0);
                _buffer = null;
                return reData;
            }

            return null;
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="readTimeOut">超时时间</param>
        public byte[] Read(int readTimeOut = 20000)
        {
            _buffer = null;
            if (!this.Open())
            {
                return null;
            }
            // Reuses a read thread still running from an earlier call, then polls _buffer every 10
            // ms; the default 20000 ms allows up to 2000 polls.
            BeginRead(readTimeOut);
            int totalTime = 0;
            int interval = 10;
            while (_buffer == null && totalTime < readTimeOut)
            {
                totalTime += interval;
                Thread.Sleep(interval);
            }
            if (_buffer != null)
            {
                byte[] reData = new byte[_buffer.Length];
                _buffer.CopyTo(reData, 0);
                _buffer = null;
                return reData;
            }

            return null;
        }

        /// <summary>
        /// 开始异步读取
        /// </summary>
        /// <param name="readTimeOut"></param>
        private void BeginRead(int readTimeOut)
        {
            // A read thread still waiting on the stream from an earlier call delivers the next
            // reply itself, so no second thread reads the same stream.
            if (_readThread != null && _readThread.IsAlive) return;
            _readThread = new Thread(new ParameterizedThreadStart(RunRead));
            _readThread.Name = "Read Thread";
            _readThread.IsBackground = true;
            _readThread.Start(readTimeOut);
        }

        /// <summary>
        /// 异步读取函数
        /// </summary>
        /// <param name="arg">超时时间</param>
        private void RunRead(object arg)
        {
            try
            {
                int timeOut;
                // The argument is the boxed int passed to Thread.Start; if parsing fails timeOut
                // stays 0 and the loop below runs once.
                int.TryParse(arg.ToString(), out timeOut);
                byte[] bytes = new byte[1024];
                int readRead = 0;

                bool waitWrite = true;
                int waited = 0;
                int sleep = 50;

                // Retries while the stream is missing or a read returns nothing, sleeping 50 ms
                // between tries; a 2000 ms timeout allows up to 40 attempts.
                do
                {
                    readRead = 0;
                    if (_fileStream != null)
                    {
                        readRead = _fileStream.Read(bytes, 0, bytes.Length);
                    }
                    waitWrite = readRead <= 0;
                    if (waitWrite)
                    {
                        waited += sleep;
                        System.Threading.Thread.Sleep(sleep);
                    }
                } while (waitWrite && waited < timeOut);

                // Only the bytes actually read are kept; a 64-byte report gives a 64-byte array.
                if (readRead > 0)
                {
                    byte[] reBytes = new byte[readRead];
                    Array.Copy(bytes, reBytes, readRead);

                    // Publishing the array here is what ends the polling loops in Read and
                    // SyncReadData.
                    _buffer = reBytes;
                }
            }
            catch (Exception exp)
            {
                LogUtil.Log(exp, "");
            }
        }


        private void BeginWrite(byte[] data)
        {
            // Cleared before the thread starts, so Write's poll can't see the previous write's
            // completion.
            _isWriteCompleted = false;
            _writeThread = new Thread(() =>
            {
                WriteSync(data);
            });
            _writeThread.Name = "Write Thread";
            _writeThread.IsBackground = true;
            _writeThread.Start();
        }

        private void WriteSync(byte[] data)
        {
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.Write(data, 0, data.Length);
                    _fileStream.Flush();
                    // Reached only when both Write and Flush return; an exception leaves the flag
                    // false, so Write times out and returns false.
                    _isWriteCompleted = true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Callback shape for FileStream.BeginWrite: it completes the pending write and logs any
        /// error.
        /// </summary>
        protected void WriteCompleted(IAsyncResult iResult)
        {
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.EndWrite(iResult);                     
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data">要发送的数据字节</param>
        /// <param name="writeTimeOut">写超时时长默认10秒</param>
        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            try
            {
                if (!this.Open())
                {
                    return false;
                }

                // Null or empty data counts as success, but only after the device has been opened.
                if (data == null || data.Length == 0)
                {
                    return true;
                }

                // Only logged; the write is still attempted.
                if (!_fileStream.CanWrite)
                {
                    LogUtil.Debug(("Can not Write !!!!!!!!!!"));
                }
                BeginWrite(data);

                int totalTime = 0;
                // Polls in 10 ms steps; the default 10000 ms allows up to 1000 checks before
                // returning false.
                while (!_isWriteCompleted && totalTime < writeTimeOut)
                {
                    totalTime += 10;
                    Thread.Sleep(10);
                }
                return _isWriteCompleted;
            }
            catch (Exception ex)
            {
                LogUtil.Debug("write: failed");
                LogUtil.Log(ex, "");
            }
            return false;
        }

        public void ClearReadChannel()
        {
        }

        public void Dispose()
        {
            // The flag is cleared first so a later Open recreates the handle and stream.
            _isOpend = false;
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.Dispose();
                    _fileStream = null;
                }

                if (_safeFileHandle != null)
                {
                    // Disposing the FileStream may already have closed the handle, so the handle
                    // is disposed only if it is still open.
                    if (!_safeFileHandle.IsClosed)
                    {
                        _safeFileHandle.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                _fileStream = null;
                LogUtil.Log(ex, "");
            }
            // Stops the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        public void CloseSomething()
        {

        }

        /// <summary>
        /// 同步读取
        /// </summary>
        /// <param name="readTimeOut">读取超时时间</param>
        public byte[] SyncReadData(int readTimeOut = 2000)
        {
            // Works like Read with a shorter default timeout, and also hands the copied reply to
            // DataCallback before clearing _buffer.
            _buffer = null;
            if (!this.Open())
            {
                return null;
            }
            BeginRead(readTimeOut);

            //累积等待
            int totalTime = 0;
            int sleeptime = 10;
            while (_buffer == null && totalTime < readTimeOut)
            {
                totalTime += sleeptime;
                Thread.Sleep(sleeptime);
            }
            if (_buffer != null)
            {
                byte[] reData = new byte[_buffer.Length];
                _buffer.CopyTo(reData, 0);
                if (this.DataCallback != null)
                {
                    this.DataCallback(reData);
                }
                _buffer = null;
                return reData;
            }
            return null;
        }

        ~SyncReadLockUsbDevice()
        {
            // Close with its defaults takes no action, since needDisposed is false.
            this.Close();
        }

        #region IUsbDevice
        public event USBDataCallbackHandler DataCallback;

        /// <summary>
        /// Set by Start and cleared by Stop; BeginRead only issues a read while it is true.
        /// </summary>
        public bool IsListening
        {
            get;
            protected set;
        }

        public void Start()
        {
            // When already listening, another asynchronous read is queued on the existing stream.
            if (this.IsListening)
            {
                BeginRead();
                return;
            }

            // A stream left open by Open is reused rather than creating a second handle.
            if (_fileStream != null && _safeFileHandle != null && !_safeFileHandle.IsClosed)
            {
                this.IsListening = true;
                this.BeginRead();
                return;
            }
            // Same open sequence as Open, but success is recorded in IsListening and _isOpend is
            // left alone.
            try
            {
                //打开设备句柄
                _safeFileHandle = Kernel32.CreateFile(Path,
                    GENERIC_READ | GENERIC_WRITE,
                    0,
                    0,
                    OPEN_EXISTING,
                    FILE_FLAG_OVERLAPPED,
                    0);
                if (!_safeFileHandle.IsInvalid)
                {
                    Thread openFSThread = new Thread(() =>
                    {
                        //通过FileStream封装句柄
                        try
                        {
                            _fileStream = new FileStream(_safeFileHandle, FileAccess.ReadWrite, 1024, true);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    });
                    openFSThread.IsBackground = true;
                    openFSThread.Start();

                    int timeOut = 2000;
                    int waited = 0;
                    int interval = 10;
                    while (waited < timeOut && _fileStream == null)
                    {
                        System.Threading.Thread.Sleep(interval);
                        waited += interval;
                    }

                    if (_fileStream != null)
                    {
                        this.IsListening = true;
                    }
                    else
                    {
                        this.IsListening = false;
                    }
                }
                else
                {
                    this.IsListening = false;
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            // Runs even after a failed open; BeginRead does nothing unless IsListening is true and
            // a stream exists.
            this.BeginRead();
        }

        protected virtual void EndReadCallback(IAsyncResult asyncResult)
        {
            try
            {
                if (asyncResult.IsCompleted && _fileStream != null)
                {
                    // EndRead returns the byte count, and AsyncState is the buffer handed to
                    // BeginRead, so only the first count bytes are forwarded.
                    int count = _fileStream.EndRead(asyncResult);
                    byte[] buf = (byte[])asyncResult.AsyncState;
                    byte[] rBuf = new byte[count];
                    Array.Copy(buf, rBuf, count);
                    if (this.DataCallback != null)
                    {
                        this.DataCallback(rBuf);
                    }
                }
                else
                {
                    LogUtil.Info("read canceled?");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            // Re-arms after every completion, including errors, making a continuous read loop that
            // stops only when IsListening is false or the stream is gone.
            this.BeginRead();
        }

        protected void BeginRead()
        {
            try
            {
                if (this.IsListening)
                {
                    // A fresh 1024-byte buffer per read, passed as the state object so the
                    // callback knows which buffer was filled.
                    byte[] rBytes = new byte[1024];
                    if (_fileStream != null)
                    {
                        _fileStream.BeginRead(rBytes, 0, rBytes.Length, new AsyncCallback(this.EndReadCallback), rBytes);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        public void Stop()
        {
            // Lowered first so that when the pending read completes after the stream is disposed,
            // the callback's re-arm does nothing.
            this.IsListening = false;
            try
            {
                LogUtil.SystemInfo("_fileStream 关闭");
                // If the device was never opened these fields are null; the resulting exception is
                // caught and logged.
                _fileStream.Dispose();
                _fileStream = null;
                _safeFileHandle.Dispose();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// 开始接受数据
        /// </summary>
        public void StartRev()
        {
            // A new token source each start, so a cancellation from an earlier StopRev can't end
            // the new thread at once.
            cts = new CancellationTokenSource();
            _receiveThread = new Thread(ReceiveData);
            _receiveThread.IsBackground = true; //线程为后台线程，不会影响程序退出
            _receiveThread.Start();
        }

        /// <summary>
        /// Checked by the ReceiveData loop and cancelled by StopRev.
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// 接受数据
        /// </summary>
        private void ReceiveData()
        {
            try
            {
                byte[] readBytes = new byte[1024];
                int count = 0;

                // Reads up to 1024 bytes per pass and sleeps 100 ms after every read until the
                // token is cancelled.
                while (!cts.Token.IsCancellationRequested)
                {
                    count = 0;
                    if (_fileStream != null)
                    {
                        count = _fileStream.Read(readBytes, 0, readBytes.Length);
                    }
                    System.Threading.Thread.Sleep(100);
                    if (count > 0)
                    {
                        byte[] retData = new byte[count];
                        Array.Copy(readBytes, retData, count);
                        // Each reply goes to _buffer, then to DataCallback, and then the event is
                        // signalled so a waiting WriteAndRead wakes to find _buffer already set.
                        _buffer = retData;

                        if (this.DataCallback != null)
                        {
                            this.DataCallback(retData);
                        }
                       
                       autoResetEvent.Set();
                    }
                    else
                    {
                        // Empty reads are logged and the loop continues.
                        LogUtil.Info("----未读取到数据------");
                    }
                }
                LogUtil.Info("----线程结束------");
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// 停止接收数据
        /// </summary>
        public void StopRev()
        {
            if (_receiveThread != null)
            {
                try
                {
                    if (_receiveThread.IsAlive) //线程处于终止状态或则未开始状态
                    {
                        // Thread.Abort throws PlatformNotSupportedException on .NET Core and
                        // later; in that case the catch waits with Join, and the finally drops the
                        // reference either way.
                        _receiveThread.Abort();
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
        #endregion
    }
}
