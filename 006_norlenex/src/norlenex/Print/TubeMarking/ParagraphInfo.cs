namespace norlenex.Print.TubeMarking
{
    /// <summary>
    /// Per-paragraph repeat and serial counters. All values start at zero.
    /// </summary>
    public class ParagraphInfo
    {
        /// <summary>
        /// 段落重复打印份数
        /// </summary>
        public int RepeatCount { get; set; }
        /// <summary>
        /// 段落索引
        /// </summary>
        public int ParagraphIndex { get; set; }
        /// <summary>
        /// 流水号序列号
        /// </summary>
        public int SerialIndex { get; set; }

        public int PrintedCount { get; set; }

        public ParagraphInfo() { }
    }
}
