/*
 * Lists the three drag-resize modes; Both comes first, so it is the enum's default value.
 */
namespace Norlenex.Documents.ViewModels
{
    public enum ResizeMode
    {
        // 拖动方式为调整宽高
        Both,

        // 拖动方式为只调宽度
        Width,

        // 拖动方式为只调高度
        Height,
    }
}
