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
        NetWork,
        /// <summary>
        /// Application print modes the editor (010) reads from its settings.
        /// </summary>
        AllInPlatform,
        Native,
        Glue,
        Print,
        Tspl,
        UsbTspl
    }
}
