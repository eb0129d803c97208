namespace norlenex.util
{
    /// <summary>
    /// How a flattening tolerance is read: as a length, or relative to the geometry's size.
    /// </summary>
    public enum ToleranceType
    {
        Absolute,
        Relative
    }
}
