namespace norlenex.Print
{
    public enum PrintMode
    {
        /// <summary>
        /// Usb is 0, so an unset PrintMode reads as Usb.
        /// </summary>
        Usb,
        Driver,
        Mix,
        NetWork
    }
}
