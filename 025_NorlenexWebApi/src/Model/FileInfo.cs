namespace Norlenex.WebApi.Model
{
    /// <summary>
    /// Identifier and link for a stored file.
    /// </summary>
    public class FileInfo
    {
        /// <summary>
        /// 文件唯一标识符
        /// </summary>
        public string file_id { get; set; }

        /// <summary>
        /// 文件链接
        /// </summary>
        public string file_url { get; set; }
    }
}
