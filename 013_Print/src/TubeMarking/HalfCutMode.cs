namespace Print.TubeMarking
{
    /// <summary>
    ///     半切模式
    /// </summary>
    public enum HalfCutMode
    {
        /// <summary>
        ///     虚半切
        /// </summary>
        HalfCut = 0,
        /// <summary>
        ///     虚切
        /// </summary>
        DashLine = 1,
        /// <summary>
        ///     实切
        /// </summary>
        SolidLine = 2,
        /// <summary>
        ///     None
        /// </summary>
        None = 3
    }
}
