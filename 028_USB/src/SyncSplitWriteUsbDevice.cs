/*
 * Wraps a device path opened through Kernel32.CreateFile in an asynchronous FileStream and offers
 * blocking write, read and write-then-read calls that run their I/O on background threads. Open
 * creates the handle and builds the stream on a helper thread, waiting up to 2000 ms for it to
 * appear. Write starts a thread that runs WriteSync and polls the _isWriteCompleted flag. Read
 * starts a RunRead thread that stores its result in the shared _buffer field, and the caller polls
 * that field every 10 ms until it is set or the timeout passes. Write, Read and WriteAndRead each
 * call Open first, and Close, Dispose and the finalizer all release the stream and handle and
 * clear the open flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace norlenex.USB
{
    ///根据需求，写操作异步，不阻塞线程，读操作同步，阻塞线程
    ///同步写数据，只能写一次，不然之前写入的会被覆盖
    public class SyncSplitWriteUsbDevice : IUsbDevice, IDisposable
    {
        #region API Definition

        /// <summary>
        /// Win32 access rights and flags passed to CreateFile in Open; the overlapped flag opens
        /// the handle for asynchronous I/O, which matches the FileStream being built with isAsync
        /// set to true.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint OPEN_EXISTING = 3;

        #endregion API Definition

        /// <summary>
        /// Only stores the path; the device is not touched until Open is called.
        /// </summary>
        public SyncSplitWriteUsbDevice(string path)
        {
            this.Path = path;
        }

        /// <summary>
        /// Dispose自动调用
        /// </summary>
        ~SyncSplitWriteUsbDevice()
        {
            // Close just calls Dispose, which in turn calls GC.SuppressFinalize.
            this.Close();
        }

        #region Public Properties

        /// <summary>
        /// 路径
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// 查找 USB 设备对应的磁盘的设备ID
        /// 例如：\\.\PHYSICALDRIVE2
        /// </summary>
        public string DeviceId { get; set; }

        #endregion Public Properties

        /// <summary>
        /// 打开usb
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            //如果打开的情况下
            if (_isOpend)
            {
                //如果handle是关闭的 那么强制关闭后重新打开
                if (_safeFileHandle.IsClosed)
                {
                    // A handle that was closed under an open flag is released through Close
                    // (Dispose) before a new CreateFile; Dispose also sets _fileStream to null, so
                    // the wait loop below waits for the new stream rather than seeing the old one.
                    Close();
                }
                else
                {
                    // Already open with a live handle, so the existing stream is reused and
                    // nothing is reopened.
                    return true;
                }
            }
            // The flag is set before the attempt and corrected below to match whether a stream was
            // actually built.
            _isOpend = true;
            try
            {
                // Share mode 0 asks for exclusive access, and OPEN_EXISTING makes the call fail if
                // the device path does not exist, which shows up as an invalid handle.
                _safeFileHandle = Kernel32.CreateFile(Path, GENERIC_READ | GENERIC_WRITE,//访问权，读还是写，这个参数为0x80000000就是只读，如果为0x40000000就是只写，如果为0xC0000000就是可读可写
                  0,
                     0,
                     OPEN_EXISTING,
                     FILE_FLAG_OVERLAPPED,
                     0);
                if (!_safeFileHandle.IsInvalid)
                {
                    // Building the stream on its own thread lets Open stop waiting after the
                    // timeout below even if the FileStream constructor does not return; a
                    // constructor exception is logged and leaves _fileStream null.
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            _fileStream = new FileStream(_safeFileHandle, FileAccess.ReadWrite, 1024, true);
                        }
                        catch (Exception ex)
                        {
                            Utils.LogUtil.Log(ex, "");
                        }
                    });
                    thread.IsBackground = true;
                    thread.Start();
                    // Polls every 10 ms for at most 2000 ms, that is, up to 200 checks of
                    // _fileStream.
                    int timeOut = 2000;
                    int currenttime = 0;
                    int per = 10;
                    while (currenttime < timeOut && _fileStream == null)
                    {
                        Thread.Sleep(per);
                        currenttime += per;
                    }
                    // Drops any read result left over from an earlier session so the first Read
                    // cannot return it.
                    _buffer = null;
                    if (_fileStream != null)
                    {
                        _isOpend = true;
                    }
                    else
                    {
                        _isOpend = false;
                    }
                    return _isOpend;
                }
                else
                {
                    // CreateFile failed (device missing or already held), so Open reports false.
                    _isOpend = false;
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
            return false;
        }

        /// <summary>
        /// 获取最后的错误
        /// </summary>
        /// <returns></returns>
        public string GetLastError()
        {
            return "";
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
            // Both parameters are ignored; every Close fully disposes the stream and handle.
            Dispose();
        }

        /// <summary>
        /// 写入并且读取数据
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 20000)
        {
            // Cleared before the write so a stale reply from an earlier call cannot be taken as
            // the answer to this command.
            _buffer = null;
            if (!this.Open()) return null;
            // Write blocks for up to 10000 ms on its own, independent of readTimeOut, and its
            // result is not used here.
            this.Write(command, writeTimeOut: 10000);
            this.BeginRead(readTimeOut);
            int curTime = 0;
            int slicT = 10;//切片时间
            // Polls the shared buffer every 10 ms; with the default 20000 ms that is up to 2000
            // checks before null is returned.
            while (_buffer == null && curTime < readTimeOut)
            {
                curTime += slicT;
                Thread.Sleep(slicT);    //适当的睡眠时间
            }
            if (_buffer != null)
            {
                // The data is copied out and the field is cleared, so the next call starts from an
                // empty slot.
                var tempReadBuffer = new byte[_buffer.Length];
                _buffer.CopyTo(tempReadBuffer, 0);
                _buffer = null;
                return tempReadBuffer; //读取到了数据，跳出搜索
            }
            return null;
        }

        /// <summary>
        /// 同步从 USB 设备读取数据
        /// </summary>
        /// <returns></returns>
        public byte[] Read(int readTimeOut = 20000)
        {
            _buffer = null;
            if (!this.Open()) return null;
            // If an earlier read thread is still blocked on the stream, no new one is started, and
            // this call waits for that thread's result.
            this.BeginRead(readTimeOut);
            int curTime = 0;
            int slicT = 10;//切片时间
            while (_buffer == null && curTime < readTimeOut)
            {
                curTime += slicT;
                Thread.Sleep(slicT);    //适当的睡眠时间
            }
            if (_buffer != null)
            {
                var tempReadBuffer = new byte[_buffer.Length];
                _buffer.CopyTo(tempReadBuffer, 0);
                _buffer = null;
                return tempReadBuffer; //读取到了数据，跳出搜索
            }
            return null; //超时
        }
        /// <summary>
        /// The current reader thread; BeginRead checks it so that at most one RunRead is active at
        /// a time.
        /// </summary>
        private Thread _readThread;
        /// <summary>
        /// 读取数据
        /// </summary>
        private void BeginRead(int readTimeOut)
        {
            // A new read thread is started only when no earlier one is still waiting on the
            // stream. The caller polls _buffer rather than joining the thread.
            if (_readThread != null && _readThread.IsAlive) return;
            // The timeout is passed as a boxed object, and RunRead turns it back into an int
            // through ToString.
            _readThread = new Thread(new ParameterizedThreadStart(RunRead));
            _readThread.Name = "Read Thread";
            _readThread.IsBackground = true;
            _readThread.Start(readTimeOut);   //指定ThreadStart委托对象 
        }

        /// <summary>
        /// No code in this class raises this event; results reach callers only through _buffer.
        /// </summary>
        public event USBDataCallbackHandler DataCallback;

        /// <summary>
        /// 读取数据的 Runner
        /// </summary>
        private void RunRead(object arg)
        {
            try
            {
                int timeOut = 0;
                // If parsing fails, timeOut stays 0, so the loop below makes a single read
                // attempt.
                int.TryParse(arg.ToString(), out timeOut);

                // One read returns at most 1024 bytes; anything longer is left for later Read
                // calls.
                byte[] bytes = new byte[1024];

                //以下代码为读取数据，赋给了一个字节数组
                int length = 0;
                bool isReadFinished = false;
                int curTime = 0;
                int per = 10;
                do
                {
                    length = 0;
                    // A zero-length result is retried every 10 ms until timeOut has elapsed; with
                    // the default 20000 ms that is up to 2000 retries, and each Read call may
                    // itself block until data arrives.
                    length = _fileStream.Read(bytes, 0, bytes.Length);
                    isReadFinished = length <= 0;
                    //读取没完成
                    if (isReadFinished)
                    {
                        curTime += per;
                        Thread.Sleep(per);
                    }
                }
                while (isReadFinished && curTime < timeOut);

                //处理读取到的命令
                if (length > 0)
                {
                    // Trims the result to the bytes actually received; a 64-byte reply gives a
                    // 64-byte array rather than the 1024-byte scratch buffer.
                    byte[] data = new byte[length];
                    System.Array.Copy(bytes, data, length); //复制

                    // Setting the field is the signal the polling caller in Read or WriteAndRead
                    // is waiting for.
                    _buffer = data;
                }
            }
            catch (Exception ex)
            {
                // On an exception _buffer stays null, so the waiting caller runs into its timeout
                // and returns null.
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Set by the write thread after Flush and polled by Write; together with _writeThread it
        /// forms the handoff between the two threads.
        /// </summary>
        private bool _isWriteCompleted;
        private Thread _writeThread;

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="data">写入的数据</param>
        private void BeginWrite(byte[] data)
        {
            // Reset before the thread starts so that Write does not see an earlier write's
            // completion.
            _isWriteCompleted = false;
            _writeThread = new Thread(() =>
            {
                WriteSync(data);
            });
            _writeThread.Name = "Write Thread";
            _writeThread.IsBackground = true;
            _writeThread.Start();   //指定ThreadStart委托对象   
        }

        private void WriteSync(byte[] data)
        {
            try
            {
                if (_fileStream != null)
                {
                    // Payloads longer than 2048 bytes are written in two calls; for example, 3000
                    // bytes go out as 2048 and then 952.
                    int maxLen = 2048;
                    if (data.Length > maxLen)
                    {
                        this._fileStream.Write(data, 0, maxLen);
                        this._fileStream.Write(data, maxLen, data.Length - maxLen);
                    }
                    else
                    {
                        this._fileStream.Write(data, 0, data.Length);
                    }
                    // Flushed before the flag is set, so Write reports success only after the
                    // stream has handed the data on.
                    _fileStream.Flush();
                    _isWriteCompleted = true;
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Completes an asynchronous write for the IAsyncResult passed in and logs any failure
        /// instead of throwing.
        /// </summary>
        protected void WriteCompleted(IAsyncResult iResult)
        {
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.EndWrite(iResult); //完成异步写
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// 写入数据,同步写入数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="writeTimeOut"></param>
        /// <returns></returns>
        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            try
            {
                if (!this.Open())
                    return false;
                // A null or empty payload counts as success without anything being written.
                if (data == null || data.Length == 0) return true;
                // This only logs; the write is still attempted.
                if (!_fileStream.CanWrite)
                {
                    Utils.LogUtil.Debug("Can not Write !!!!!!!!!!");
                }
                BeginWrite(data);

                int curTime = 0;
                // Polls every 10 ms; after writeTimeOut it returns false while the write thread
                // may still be running in the background.
                while (!_isWriteCompleted && curTime < writeTimeOut)
                {
                    curTime += 10;
                    Thread.Sleep(10);
                }
                return _isWriteCompleted;
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Debug("write: failed");
                Utils.LogUtil.Log(ex, "");
            }
            return false;
        }

        /// <summary>
        /// 清空读通道的数据
        /// </summary>
        /// <returns></returns>
        public void ClearReadChannel()
        {
            // Each Read waits up to 30 ms, and any data read is discarded; since Length >= 0 holds
            // for every array, the loop ends only when a Read returns null.
            byte[] readBuffer = null;
            do
            {
                readBuffer = this.Read(30);
            } while (readBuffer != null && readBuffer.Length >= 0); //清空缓冲区
        }

        /// <summary>
        /// 手动关闭会关闭文件流和因句柄
        /// </summary>
        /// <returns></returns>
        public void Dispose()
        {
            // Cleared first so the next Open goes through CreateFile again instead of reusing this
            // instance.
            _isOpend = false;
            try
            {
                if (_fileStream != null)
                {
                    //关闭数据流
                    _fileStream.Dispose();
                    // Set to null so the wait loop in Open can tell when a new stream has been
                    // built.
                    _fileStream = null;
                }
                if (_safeFileHandle != null && !_safeFileHandle.IsClosed)
                {
                    //关闭接口 
                    _safeFileHandle.Dispose();
                }
            }
            catch (Exception ex)
            {
                _fileStream = null;
                Utils.LogUtil.Log(ex, "");
            }
            // The finalizer is not needed once the resources are released here.
            GC.SuppressFinalize(this);//告诉垃圾回收器不要调用 析构函数方法 对应 C# 析构函数
        }

        private Microsoft.Win32.SafeHandles.SafeFileHandle _safeFileHandle;
        private FileStream _fileStream;

        /// <summary>
        /// Result slot shared between the read thread and the polling callers; null means no data
        /// yet.
        /// </summary>
        public byte[] _buffer;
        /// <summary>
        /// Tracks whether Open succeeded; Open, Dispose and the open-failure paths write it.
        /// </summary>
        private bool _isOpend = false;

        public void CloseSomething()
        {
        }

        #region IUsbDevice 成员

        /// <summary>
        /// SyncReadData and Start are not supported by this class and always throw.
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
