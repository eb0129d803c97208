namespace norlenex.Util
{
    /// <summary>
    /// Turn of an IImage, clockwise; the values match PrintDirection's.
    /// </summary>
    public enum ImageDirection
    {
        Normal,
        Rotate90,
        Rotate180,
        Rotate270
    }
}
