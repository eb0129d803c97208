namespace norlenex.Information
{
    /// <summary>
    /// Log tags of the USB print path, beside PrinterUsbTrace's "[PrinterUsb][…]" tags.
    /// </summary>
    public static class PrintUsbLog
    {
        /// <summary>
        /// A send the printer did not take (USBPrinter.Send, WidePrinter.Send).
        /// </summary>
        public const string Send = "[PrinterUsb][发送失败]";
    }
}
