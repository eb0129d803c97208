namespace Print
{
    /// <summary>
    /// The value times 90 gives the angle, e.g. Rotate270 is 3, giving 270.
    /// </summary>
    public enum PrintDirection
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal,
        /// <summary>
        /// 旋转90度
        /// </summary>
        Rotate90,
        /// <summary>
        /// 旋转180度
        /// </summary>
        Rotate180,
        /// <summary>
        /// 旋转270度
        /// </summary>
        Rotate270,
    }
}
