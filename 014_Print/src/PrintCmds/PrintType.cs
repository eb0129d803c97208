namespace Print.PrintCmds
{
    /// <summary>
    /// Normal for a first print, Change for a reprint.
    /// </summary>
    public enum PrintType
    {
        /// <summary>
        /// 普通打印
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 换色打印(内存其他原因重新打印)
        /// </summary>
        Change = 1,
    }
}
