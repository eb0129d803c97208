namespace Print.MutilColorPrint
{
    /// <summary>
    /// 彩色转单色颜色类型
    /// </summary>
    public enum ColorType
    {
        /// <summary>
        /// 黑色
        /// </summary>
        Black = 0,
        /// <summary>
        /// 白色
        /// </summary>
        White,
        /// <summary>
        /// 红色
        /// </summary>
        Red,
        /// <summary>
        /// 绿色
        /// </summary>
        Green,
        /// <summary>
        /// 蓝色
        /// </summary>
        Blue,
        /// <summary>
        /// 黄色
        /// </summary>
        Yellow,
        /// <summary>
        /// 自定义
        /// </summary>
        Custom
    }
}
