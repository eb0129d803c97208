using Avalonia.Controls;

namespace norlenex.Editor.Controls;

/// <summary>
/// 容器大小不受内部元素影响的标签，
/// 可以避免由于标签内容过长导致的文本框外框形状变形的问题
/// 但容器大小不受内部元素影响，要确保气大小在内部元素的范围之内
/// </summary>
public class NoClipTextBlock:TextBlock
{
    public NoClipTextBlock()
    {
        // With clipping off, text longer than the control draws past its edges instead of being
        // cut.
        ClipToBounds = false;
    }
}
