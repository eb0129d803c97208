/*
 * Adapts a UsbLibrary HID device to IUsbDevice, with reads driven by the device's data event. Open
 * creates the device through UsbLibrary.HIDDevice.InitDevice using the rewritten path and the
 * hardware ID, and subscribes Device_DataRecieved. That handler logs each non-empty report,
 * forwards it to DataCallback, stores it in _buffer and sets isDataReceivce. Read and WriteAndRead
 * poll that flag and return _buffer. Write sends through device.SendData and always reports true,
 * and Close releases the device only when both needDisposed and isAppExit are set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using USB;
using Utils;

namespace USB
{
    public class ThirdUsbDevice : IUsbDevice
    {
        string HardwareID;
        bool isOpen;
        byte[] _buffer;
        UsbLibrary.SpecifiedDevice device;
        string deviceId;
        public ThirdUsbDevice(string vPath, string HardwareID = null)
        {
            this.HardwareID = HardwareID;
            LogUtil.SystemDebug("The HardwareID is " + HardwareID);
            // Replaces one GUID segment of the path with another and removes the "\\?\" prefix;
            // the result is the path later handed to InitDevice.
            Path = vPath.Replace("#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}", "#{a5dcbf10-6530-11d2-901f-00c04fb951ed}").Replace("\\\\?\\", "");
        }
        /// <summary>
        /// 路径
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// 唯一表示
        /// </summary>
        public string DeviceId
        {
            get
            {
                return deviceId;
            }
            set
            {
                deviceId = value;
            }
        }
        /// <summary>
        /// 清空读通道的数据
        /// </summary>
        public void ClearReadChannel()
        {
        }
        /// <summary>
        /// 卸载lib驱动 用于反d32驱动库
        /// </summary>
        public void UninstallLibUsbDevice()
        {
            // Sends the stored deviceId with an "uninstall" option to
            // LibUsbDeviceUtils.InitLibDevice, so DeviceId must be set beforehand.
            LibUsbDeviceUtils.InitLibDevice(deviceId, new List<string>() { "uninstall" });
        }
        /// <summary>
        /// 关闭设备
        /// </summary>
        public void Close(bool needDisposed = false, bool isAppExit = false)
        {
            // With needDisposed alone, the device is only marked closed and kept; the next Open
            // then reuses it because device is not null.
            if (needDisposed)
            {
                isOpen = false;
                if (isAppExit)
                {
                    try
                    {
                        if (device != null)
                        {
                            // Unsubscribed before disposal so the handler is not called on a
                            // device that is being torn down.
                            device.DataRecieved -= Device_DataRecieved;
                            device.Dispose();
                        }
                    }
                    finally
                    {
                        // Cleared in finally, even if Dispose throws, so the next Open creates a
                        // fresh device.
                        device = null;
                    }
                }
            }
        }
        /// <summary>
        /// 获取错误
        /// </summary>
        /// <returns></returns>
        public string GetLastError()
        {
            // Turns the calling thread's last Win32 error code into its system message text.
            return new Win32Exception(Marshal.GetLastWin32Error()).Message; ;
        }
        /// <summary>
        /// 连接设备
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            if (isOpen)
            {
                return true;
            }
            else
            {
                // A new device is created only when none exists; after a close that kept the
                // device, the existing object and its subscription are reused.
                if (device == null)
                {
                    try
                    {
                        device = UsbLibrary.HIDDevice.InitDevice(Path, HardwareID) as UsbLibrary.SpecifiedDevice;
                        if (device != null)
                        {
                            device.DataRecieved += Device_DataRecieved;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Error(ex);
                    }
                }

                // Open reports success whenever a device object exists; a failed InitDevice leaves
                // isOpen false, so the next call tries again.
                isOpen = (device != null);
                return isOpen;
            }
        }
        bool isDataReceivce = false;
        /// <summary>
        /// 数据接收事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Device_DataRecieved(object sender, UsbLibrary.DataRecievedEventArgs args)
        {
            // Empty reports are ignored and leave the flag and buffer unchanged.
            if (args.data.Length == 0)
            {
                return;
            }
            Utils.LogUtil.SystemDebug("从设备读取到的数据:" + string.Join(" ", args.data));
            // Subscribers get the report before it is stored for polling readers.
            DataCallback?.Invoke(args.data);
            _buffer = args.data;
            isDataReceivce = true;
        }
        public event USBDataCallbackHandler DataCallback;
        /// <summary>
        /// 从buffer中读数据
        /// </summary>
        /// <param name="readTimeOut"></param>
        /// <returns></returns>
        public byte[] Read(int readTimeOut = 2000)
        {
            // A reply received before this call is returned at once, and the flag is cleared so
            // the same array is not returned again.
            if (isDataReceivce && _buffer != null)
            {
                isDataReceivce = false;
                return _buffer;
            }
            else
            {
                // Clears any stale buffer, then polls every 100 ms; with the default 2000 ms that
                // is up to 20 checks.
                _buffer = null;
                int time = 0;
                while (!isDataReceivce && time < readTimeOut)
                {
                    Thread.Sleep(100);
                    time += 100;
                }
                // The flag is cleared even on timeout, and the method returns null when nothing
                // arrived.
                isDataReceivce = false;
                return _buffer;
            }
        }

        /// <summary>
        /// 写入数据接口
        /// </summary>
        /// <param name="data"></param>
        /// <param name="writeTimeOut"></param>
        /// <returns></returns>
        public bool Write(byte[] data, int writeTimeOut = 10000)
        {
            // Always returns true; send failures are only logged inside WriteCommand.
            this.WriteCommand(data, writeTimeOut);
            return true;
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="commandToWrite"></param>
        private void WriteCommand(byte[] commandToWrite, int writeTimeOut = 10000)
        {
            try
            {
                // Nothing is sent if Open has not created a device.
                if (device != null)
                {
                    LogUtil.SystemDebug("写入设备的数据:" + string.Join(" ", commandToWrite));
                    device.SendData(commandToWrite, writeTimeOut);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error(ex);
            }
        }
        /// <summary>
        /// 写入并且读取数据
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 2000)
        {
            _buffer = null;
            // readTimeOut is also used as the send timeout.
            WriteCommand(command, readTimeOut);

            int slicT = 50;
            int time = 0;
            // Waits for Device_DataRecieved to set the flag; because _buffer was cleared before
            // sending, only a report that arrives after that point is returned.
            while (!isDataReceivce && time < readTimeOut)
            {
                Thread.Sleep(100);
                time += slicT;
            }
            isDataReceivce = false;
            return _buffer;
        }

        public void CloseSomething()
        {
        }

        #region IUsbDevice 成员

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
