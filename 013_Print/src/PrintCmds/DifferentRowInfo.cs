using System;

namespace Print.PrintCmds
{
    /// <summary>
    /// PT-20打印机不同行信息
    /// </summary>
    public class DifferentRowInfo
    {
        /// <summary>
        /// 行索引
        /// </summary>
        public Int32 RowIndex { get; set; }

        /// <summary>
        /// 不同数据的起始索引
        /// </summary>
        public Int32 DifferentStartIndex { get; set; }

        /// <summary>
        /// 不同数据
        /// </summary>
        public Byte[] Data { get; set; }

        /// <summary>
        /// 新行行信
        /// </summary>
        public Byte[] NewRow { get; set; }


        /// <summary>
        /// GetDifferentRows fills this. Data holds only the changed span, while NewRow is the new
        /// image's own row array.
        /// </summary>
        public DifferentRowInfo()
        {
        }
    }
}
