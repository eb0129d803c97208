namespace norlenex.Print
{
    public enum PaperDirection
    {
        /// <summary>
        /// Explicit 0 and 1 keep stored values stable if the members are reordered.
        /// </summary>
        Vertical = 0,
        Horizontal = 1,
        /// <summary>
        /// The editor's (010) names for the two directions.
        /// </summary>
        Portrait = Vertical,
        Landscape = Horizontal
    }
}
