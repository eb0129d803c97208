namespace norlenex.Print
{
    public enum PaperGapType
    {
        /// <summary>
        /// Starts at 1, so a default 0 is not a member; Unset is 0xFF.
        /// </summary>
        Gap = 0x01,
        None = 0x02,
        Hole = 0x03,
        Black = 0x04,
        Folding = 0x05,
        Unset = 0xFF
    }
}
