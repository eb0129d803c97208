namespace norlenex.Print
{
    public enum PrinterState
    {
        /// <summary>
        /// Idle is 0, so an unset PrinterState reads as Idle.
        /// </summary>
        Idle,
        Printing,
        Offline,
        OnLine,
        /// <summary>
        /// Network printer states the editor (010) shows.
        /// </summary>
        Connected,
        Disconnect,
        Error
    }
}
