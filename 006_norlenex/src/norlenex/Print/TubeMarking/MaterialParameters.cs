namespace norlenex.Print.TubeMarking
{
    /// <summary>
    /// Base and Label share 100000. Type numbers go up in steps of 100000.
    /// </summary>
    class MaterialParameters
    {
        /// <summary>
        /// 基础类型编号
        /// </summary>
        public const int Base = 100000;
        /// <summary>
        /// 贴纸类型编号
        /// </summary>
        public const int Label = 100000;
        /// <summary>
        /// 套管类型编号
        /// </summary>
        public const int Tube = 200000;
        /// <summary>
        /// 热缩管类型编号
        /// </summary>
        public const int HeatShrinkTube = 300000;
        /// <summary>
        /// 标志条类型编号
        /// </summary>
        public const int DesignationStrip = 400000;
    }
}
