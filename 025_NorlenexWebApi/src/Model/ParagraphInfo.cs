namespace Norlenex.WebApi.Model
{
    /// <summary>
    /// Settings for one printed paragraph. The field names are serialized as they are, so renaming
    /// one changes the payload.
    /// </summary>
    public class ParagraphInfo
    {
        public int repeatNum;
        /// <summary>
        /// 段落类型，EnumParagraphType
        /// </summary>
        public int paragraphType;
        /// <summary>
        /// 当前段落打印长度
        /// </summary>
        public double paragraphLength;
        /// <summary>
        /// 当前段落留白
        /// </summary>
        public int blankArea;
        /// <summary>
        /// 段落内容
        /// </summary>
        public string content;
        /// <summary>
        /// 图片背景
        /// </summary>
        public string backgroundImageBase64;

        public string backgroundImage;
        public string previewImage;
        public string previewImageBase64;
        /// <summary>
        /// 段落内容对齐方式
        /// </summary>
        public int alignment;
        /// <summary>
        /// 页码起始
        /// </summary>
        public int pageNumStart;
        /// <summary>
        /// 页码结束
        /// </summary>
        public int pageNumEnd;

        /// <summary>
        /// 数据源
        /// </summary>
        public int dataSourceColIndex;//数据源列
        
        /// <summary>
        /// Excel开始自动生成编号
        /// </summary>
        public int tExcelState;

        /// <summary>
        /// This and tExcelState are plain int flags; no values are defined here.
        /// </summary>
        public int tSerialNumber;
    }
}
