/*
 * Maps a visual to its TopLevel via TopLevel.GetTopLevel, returning null when the visual itself is
 * null.
 */
using Avalonia;
using Avalonia.Controls;

namespace Avalonia.VisualTree
{
    public static class VisualRootCompatExtensions
    {
        public static TopLevel? GetVisualRoot(this Visual? visual)
        {
            return visual == null ? null : TopLevel.GetTopLevel(visual);
        }
    }
}
