namespace Norlenex.Update
{
    /// <summary>
    /// 应用文件
    /// </summary>
    public class AppFile
    {
        /// <summary>
        /// 文件名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// MD5哈希值
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileLength { get; set; }

        /// <summary>
        /// 文件是否是Zip包
        /// 如果文件是Zip包，则需要解压之后使用替换
        /// </summary>
        public bool IsZip { get; set; }
    }
}
