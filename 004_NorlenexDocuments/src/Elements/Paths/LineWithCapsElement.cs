/*
 * A line whose start cap and end cap are chosen separately, each starting at the enum's zero
 * value.
 */
namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 线段变体, 包含了端点信息
    /// </summary>
    public class LineWithCapsElement : PathElement
    {
        public CapType StartCapType { get; set; }
        public CapType EndCapType { get; set; }
    }
}
