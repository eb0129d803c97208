namespace norlenex.Print
{
    public enum PrintDirection
    {
        /// <summary>
        /// Normal is 0, then 90-degree steps, so value times 90 gives the angle.
        /// </summary>
        Normal,
        Rotate90,
        Rotate180,
        Rotate270,
        /// <summary>
        /// The editor's (010) name for printing unturned.
        /// </summary>
        Horizontal = Normal
    }
}
