namespace Norlenex.Documents.ViewModels
{
    /// <summary>
    /// Chooses whether a document keeps its default size or a custom one.
    /// </summary>
    public enum DocumentResizeMode
    {
        // 默认
        Default,

        // 自定义大小
        Custom,

        // Zoom by Scale; the current editor's DocumentViewModel reads it.
        Scale
    }
}
