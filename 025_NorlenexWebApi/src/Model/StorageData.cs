namespace Norlenex.WebApi.Model
{
    /// <summary>
    /// The remaining template quota equals limitTemplateCount minus usedTemplateCount, for example
    /// 100 - 37 = 63.
    /// </summary>
    public class StorageData
    {
        /// <summary>
        /// 模板可以存储的个数
        /// </summary>
        public int limitTemplateCount { get; set; }  
        /// <summary>
        /// 已使用的模板个数
        /// </summary>
        public int usedTemplateCount { get; set; }
    }
}
