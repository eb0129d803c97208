/*
 * Drives a print device through PrintInterface without keeping a handle. Each Write opens the
 * path, writes the whole command in one call and closes it, and each Read does the same with an
 * overlapped read bounded by a timeout. Open always returns true and Close does nothing, so a
 * missing device shows up only as a false Write or a null Read.
 */
using System;
using Utils;

namespace norlenex.USB
{
    /// <summary>
    /// PT3080打印机旧指令，CAN般规定
    /// </summary>
    public class PtPrintUsbDevice : IUsbDevice
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        public PtPrintUsbDevice(string path)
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
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="needDisposed"></param>
        /// <param name="isAppExit"></param>
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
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
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="writeTimeOut"></param>
        /// <returns></returns>
        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            if (!Open()) return false;
            bool ret = false;
            try
            {
                // Null data throws while its length is taken; the exception is logged and the
                // method returns false.
                ret = PrintInterface.Send_Print_write_Cmd(in data, this.Path, (uint)data.Length);
            }
            catch (Exception ex)
            {
                LogUtil.Error(ex);
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="readTimeOut"></param>
        /// <returns></returns>
        public byte[] Read(int readTimeOut = 2000)
        {
            if (!Open()) return null;

            try
            {
                // DEF_READ_BUFFER_LENGTH = 1024
                byte[] recv = new byte[PrintInterface.DEF_READ_BUFFER_LENGTH];
                uint receivedLen = 0;
                // Recv_Data replaces recv through its out parameter with a new array of the same
                // length, and returns false on open failure, error or timeout.
                bool ret = PrintInterface.Recv_Data(Path, out recv, (uint)recv.Length, ref receivedLen, (uint)readTimeOut);
                if (ret == false)
                    return null;
                // Trimmed to the reported count, e.g. a 6-byte reply yields a 6-byte array; a
                // count of 0 yields an empty array.
                byte[] recv2 = new byte[receivedLen];
                Buffer.BlockCopy(recv, 0, recv2, 0, recv2.Length);

                return recv2;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return null;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="command"></param>
        /// <param name="readTimeOut"></param>
        /// <returns></returns>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 2000)
        {
            if (!Open()) return null;
            // Reads only after a successful write, so a failed write returns null without reading.
            if (!Write(command, readTimeOut)) return null;

            return Read(readTimeOut);
        }
        /// <summary>
        /// 清除已读走的数据
        /// </summary>
        public void ClearReadChannel()
        {
            byte[] buffer = null;
            do
            {
                // Each read waits up to 100 ms; the loop stops on the first read that fails, times
                // out or returns no bytes.
                buffer = Read(100);
            } while (buffer != null && buffer.Length > 0);
        }
        /// <summary>
        /// 
        /// </summary>
        public void CloseSomething() { }

        /// <summary>
        /// Not supported here; callers get NotSupportedException, as with Start.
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
