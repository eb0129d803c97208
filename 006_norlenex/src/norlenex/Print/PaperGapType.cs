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
        Unset = 0xFF,
        /// <summary>
        /// Names the editor (010, 021) uses: Through and GapPaper are gap paper (空隙纸); the
        /// coloured marks and white marks have numbers of their own.
        /// </summary>
        Through = Gap,
        GapPaper = Gap,
        Red = 0x06,
        Gray = 0x07,
        Blue = 0x08,
        white_marks = 0x09
    }
}
