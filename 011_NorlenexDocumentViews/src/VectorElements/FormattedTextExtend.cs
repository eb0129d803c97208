/*
 * Measures formatted text width including trailing whitespace, so trailing spaces count toward the
 * layout width.
 */
using Avalonia;
using Avalonia.Media;

namespace Norlenex.Document.Views.VectorElements;

public static class FormattedTextExtend
{
    public static double GetActualWidth(this FormattedText formattedText)
    {
        return formattedText.WidthIncludingTrailingWhitespace;
    }
}
