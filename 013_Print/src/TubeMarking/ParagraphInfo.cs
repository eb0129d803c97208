namespace Print.TubeMarking
{
    /// <summary>
    /// 打印段落信息 包含重复打印数量
    /// </summary>
    public class ParagraphInfo
    {
        /// <summary>
        /// This is plain data, and nothing here keeps PrintedCount within RepeatCount or the
        /// indexes non-negative.
        /// </summary>
        public int RepeatCount { get; set; }

        //BUG16039 P802RFID标签打印_无多次打印功能
        public int ParagraphIndex { get; set; }

        //BUG16023 P700_P800_弯曲打印RFID标签，便携式打印出来的效果比持续式打印多半个标签
        public int SerialIndex { get; set; }

        //BUG16039 P802RFID标签打印_无多次打印功能
        public int PrintedCount { get; set; }
    }
}
