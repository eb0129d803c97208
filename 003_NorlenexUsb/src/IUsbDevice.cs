namespace norlenex.USB
{
    /// <summary>
    /// Receives the bytes a device sends while it is listening.
    /// </summary>
    public delegate void USBDataCallbackHandler(byte[] data);

    /// <summary>
    /// One USB printer connection as the printers use it (SyncUsbDevice on Linux). Timeouts are in
    /// milliseconds; a read that gets nothing returns null.
    /// </summary>
    public interface IUsbDevice
    {
        string Path { get; }
        string DeviceId { get; set; }
        event USBDataCallbackHandler DataCallback;
        bool Open();
        void Close(bool needDisposed = false, bool isAppExit = false);
        string GetLastError();
        bool Write(byte[] data, int writeTimeOut = 10000);
        byte[] Read(int readTimeOut = 20000);
        byte[] WriteAndRead(byte[] command, int readTimeOut = 20000);
        byte[] SyncReadData(int readTimeOut = 2000);
        void ClearReadChannel();
        void CloseSomething();
        void Start();
    }
}
