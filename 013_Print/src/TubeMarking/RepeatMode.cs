namespace Print.TubeMarking
{
    /// <summary>
    /// 独立打印模式
    /// </summary>
    public enum RepeatMode
    {
        /// <summary>
        /// M112233 is 0, so it is the default value.
        /// </summary>
        M112233,   //按列
        M123123   //按行
    }
}
