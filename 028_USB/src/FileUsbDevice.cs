/*
 * Talks to a device path through a synchronous FileStream, writing through a BinaryWriter and
 * reading through a BinaryReader wrapped around it. Open builds the handle, stream, writer and
 * reader, and Read, Write and WriteAndRead call it first, so a closed handle is reopened on
 * demand. Each read runs as a Task that the caller waits on for at most readTimeOut. An unfinished
 * task is kept in _readTask and reused by the next Read instead of a second read being started.
 * Dispose, Close and the finalizer release the stream and handle and drop the writer, reader and
 * task.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace norlenex.USB
{
    /// <summary>
    /// 文件读写方式操作USB设备
    /// </summary>
    public class FileUsbDevice : IUsbDevice
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const int BUFFERLENGTH = 1024;
        private SafeFileHandle _safeFileHandle;
        private FileStream _fileStream = null;
        private BinaryWriter _writer;
        private BinaryReader _reader;
        /// <summary>
        /// The device read in progress or last finished; while it is unfinished, Read waits on it
        /// rather than starting another.
        /// </summary>
        private System.Threading.Tasks.Task<byte[]> _readTask;
        public byte[] _buffer = null;
        private bool _isOpend = false;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        public FileUsbDevice(string path)
        {
            this.Path = path;
        }
        /// <summary>
        /// 
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// 数据回调处理
        /// </summary>
        public event USBDataCallbackHandler DataCallback;
        /// <summary>
        /// 清除已读走的数据
        /// </summary>
        public void ClearReadChannel()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="needDisposed"></param>
        /// <param name="isAppExit"></param>
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
            Dispose();
        }
        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            // Marked closed first so that the next Open rebuilds everything even if the disposal
            // below throws.
            _isOpend = false;
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.Dispose();
                    _fileStream = null;
                }
                if (_safeFileHandle != null && _safeFileHandle.IsClosed == false)
                {
                    _safeFileHandle.Dispose();
                }
                // Dropped so the next Open creates fresh ones; a read task still blocked on the
                // device is not waited for.
                _writer = null;
                _reader = null;
                _readTask = null;
            }
            catch (Exception ex)
            {
                _fileStream = null;
                Utils.LogUtil.Log(ex, "");
            }
            // Take yourself off the Finalization queue 
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetLastError()
        {
            // Always empty; no error text is recorded by this class.
            return string.Empty;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // A live handle is reused; a handle found closed is torn down by Close and then
            // reopened.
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
            try
            {
                _isOpend = false;
                // Flags 0 opens the handle for synchronous I/O, matching isAsync false for the
                // FileStream; share mode 0 makes the open exclusive.
                uint dwFlagsAndAttributes = 0;
                int buffer = 1024;
                bool isAsync = false;
                _safeFileHandle = Kernel32.CreateFile(Path,
                GENERIC_READ | GENERIC_WRITE,
                0,//Kernel32.CreateFile 的参数 lpSecurityAttributes 为 0，这个参数是判断设备的文件描述符是否可根据 handle 进行子进程的继承
                0,
                OPEN_EXISTING,
                dwFlagsAndAttributes,
                0);

                if (_safeFileHandle.IsInvalid == false)
                {
                    /*如果文件句柄是无效的,那么因为一些特殊原因,...,导至访问不了该设备,
                       ...,比如设备被其它程序占有了.(我是这样理解的O(∩_∩)O~).
                       */
                    System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            // Created on a background thread while Open polls below for up to 2000
                            // ms; if the constructor throws, _fileStream stays null and Open
                            // reports failure.
                            _fileStream = new FileStream(_safeFileHandle, FileAccess.ReadWrite, buffer, isAsync);
                            _writer = new BinaryWriter(_fileStream);
                            _reader = new BinaryReader(_fileStream);
                            _isOpend = true;
                        }
                        catch (Exception ex)
                        {
                            Utils.LogUtil.Log(ex, "");
                        }
                    }));
                    t.IsBackground = true;
                    t.Start();
                    int maxTimeOut = 2000;
                    int totalTime = 0;
                    int timeout = 10;
                    // Waits in 10 ms steps until both the stream and the reader exist, because
                    // Read depends on _reader.
                    while (totalTime < maxTimeOut && (_fileStream == null || _reader == null))
                    {
                        System.Threading.Thread.Sleep(timeout);
                        totalTime += timeout;
                    }
                    _buffer = null;
                    // The outcome depends on the stream alone and overrides what the background
                    // thread set.
                    _isOpend = _fileStream == null ? false : true;
                    return _isOpend;
                }
                else
                {
                    _isOpend = false;
                    return _isOpend;
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
                _isOpend = false;
            }
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="readTimeOut"></param>
        /// <returns></returns>
        public byte[] Read(int readTimeOut = 2000)
        {
            if (!Open()) return null;
            // A single Read returns as soon as the device delivers data, possibly fewer than
            // 1024 bytes; null is returned when nothing arrives within readTimeOut. A read still
            // pending from an earlier call delivers the next reply itself.
            if (_readTask == null || _readTask.IsCompleted)
            {
                // Captured locally so the task keeps reading from this reader even if Dispose
                // later nulls the field.
                BinaryReader reader = _reader;
                _readTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    byte[] data = new byte[BUFFERLENGTH];
                    // reader.Read returns the count actually received and Array.Resize trims the
                    // 1024-byte buffer to it, e.g. a 12-byte reply becomes a 12-byte array; a
                    // count of 0 gives an empty array, not null.
                    Array.Resize(ref data, reader.Read(data, 0, BUFFERLENGTH));
                    return data;
                });
            }
            // On timeout the task keeps running and stays in _readTask; a read that threw surfaces
            // here as an AggregateException from Wait, since this method has no try block.
            if (!_readTask.Wait(readTimeOut)) return null;
            return _readTask.Result;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="writeTimeOut"></param>
        /// <returns></returns>
        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            if (!Open()) return false;

            try
            {
                // BinaryWriter.Write(byte[]) writes the whole array; a null array throws, is
                // logged, and the method returns false.
                _writer.Write(data);
                // The pause before Flush makes every successful Write take at least 100 ms.
                System.Threading.Thread.Sleep(100);
                _writer.Flush();
                return true;
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="command"></param>
        /// <param name="readTimeOut"></param>
        /// <returns></returns>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 2000)
        {
            // Reads only after a successful write; a failed write returns null without reading.
            if (Write(command, 10000)) return Read(readTimeOut);
            return null;
        }
        /// <summary>
        /// 
        /// </summary>
        public void CloseSomething() { }
        /// <summary>
        /// The finalizer runs the same teardown as Dispose through Close; Dispose suppresses it
        /// after an explicit call.
        /// </summary>
        ~FileUsbDevice()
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
