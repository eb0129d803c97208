namespace norlenex.USB
{
    /// <summary>
    /// How UsbDeviceEnumerator.GetConnectedUsbDevices finds devices; Auto tries the others in
    /// order.
    /// </summary>
    public enum UsbDetectionMethod
    {
        Auto,
        Udev,
        SysFs,
        Libusb,
        DevBus
    }

    public enum UsbEventType
    {
        Added,
        Removed,
        Changed
    }

    public enum UsbDeviceEventType
    {
        Added,
        Removed,
        Changed
    }

    public enum DeviceChangeType
    {
        Added,
        Removed,
        Changed
    }

    public enum UsbMonitorErrorType
    {
        Unknown,
        StartFailed,
        MonitorFailed
    }

    /// <summary>
    /// A printer's busy state as its status reply gives it.
    /// </summary>
    public enum PrinterStatus
    {
        Ready,
        Busy
    }

    public enum PrinterEventType
    {
        Added,
        Removed,
        StatusChanged
    }
}
