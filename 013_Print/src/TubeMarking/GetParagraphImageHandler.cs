using Utils;

namespace Print.TubeMarking
{
    /// <summary>
    /// 获取段落图片
    /// </summary>
    /// <param name="paragraphInfo">段落信息</param>
    /// <returns>段落图片</returns>
    public delegate IImage GetParagraphImageHandler(ParagraphInfo paragraphInfo);
}
