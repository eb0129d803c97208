/*
 * Sends print data to a device path through PrintInterface, which opens and closes the path inside
 * each send. Open always succeeds and Read always returns null, so WriteAndRead returns null even
 * after a successful write.
 */
using System;

namespace norlenex.USB
{
    /// <summary>
    /// 
    /// </summary>
    public class PTUsbDevice : IUsbDevice
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="vPath"></param>
        public PTUsbDevice(string vPath)
        {
            Path = vPath;
        }

        public string Path { get; set; }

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

        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
        }
        public void CloseSomething() { }

        public string GetLastError()
        {
            return string.Empty;
        }
        public bool Open()
        {
            return true;
        }

        public byte[] Read(int readTimeOut = 2000)
        {
            return null;
        }
        public void Start()
        {
            throw new NotSupportedException();
        }

        public byte[] SyncReadData(int readTimeOut = 2000)
        {
            throw new NotSupportedException();
        }

        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            // Data goes out in 4,000,000-byte chunks with the last 4 bytes as a separate final
            // write; 10,000,004 bytes become two full chunks, a 2,000,000-byte remainder, then 4
            // bytes.
            int splitLen = 4000000;
            return PrintInterface.Send_Print_write_Cmd_SPLIT_1(data, Path, (uint)data.Length, (uint)splitLen, 4);
        }

        public byte[] WriteAndRead(byte[] command, int readTimeOut = 2000)
        {
            if (Write(command, readTimeOut))
            {
                return Read(readTimeOut);
            }
            return null;
        }
    }
}
