/*
 * Extension methods that measure one Avalonia FormattedText for layout: its width including
 * trailing spaces, its height, and its advance along a stacked column. Line breaks and zero-width
 * characters can be made to count as nothing. GetStackAdvance builds on GetActualHeight, and
 * TextUtil's row and column measuring calls both.
 */
using Avalonia.Media;
using System.Text.RegularExpressions;

namespace norlenex.Util;

public static class FormattedTextExtend
{
    /// <summary>
    /// 使用 WidthIncludingTrailingWhitespace 宽度（宽度 + 行尾空格宽度）
    /// 相较于Width，修复末尾空格无宽度的问题
    /// </summary>
    /// <param name="formattedText"></param>
    /// <returns></returns>
    public static double GetActualWidth(this FormattedText formattedText)
    {
        return formattedText.WidthIncludingTrailingWhitespace;
    }

    public static double GetActualHeight(this FormattedText formattedText, string text, bool isIgnoreZeroWidthChar = false)
    {
        var actualHeight = formattedText.Height;
        // With the flag set, text holding a carriage return, line feed, U+200B to U+200F or U+FEFF
        // anywhere reports height 0, so such units add no extent.
        if(isIgnoreZeroWidthChar && Regex.Match(text, "[\r\n\u200B-\u200F\uFEFF]").Success)
        {
            actualHeight = 0;
        }
        return actualHeight;
    }

    /// <summary>
    /// 栈方向的单字前进量（stack advance）：
    /// <list type="bullet">
    ///   <item><description><see cref="TextDirection.Vertical"/>：列内从上到下；</description></item>
    ///   <item><description><see cref="TextDirection.HorizontalRotateNeg90"/>：观察者顶向右转（渲染为 -90°）后的列内从上到下；</description></item>
    /// </list>
    /// 两者在列内的视觉关系一致，因此栈方向 em 总位移语义相同。
    /// </summary>
    public static double GetStackAdvance(
        this FormattedText formattedText,
        string text,
        double fontSize,
        bool isIgnoreZeroWidthChar = false,
        TextDirection textDirection = TextDirection.Vertical)
    {

        if (isIgnoreZeroWidthChar && text!=null && Regex.Match(text, "[\r\n\u200B-\u200F\uFEFF]").Success)
        {
            return 0;
        }
        // Both stacked directions advance one em whatever the glyph measures, e.g. fontSize 16
        // gives 16.
        if (textDirection == TextDirection.HorizontalRotateNeg90 || textDirection == TextDirection.Vertical)
        {
            return fontSize;
        }

        // Other directions fall back to measured height; the zero-width flag is not passed on, so
        // the check above is the only one.
        return formattedText.GetActualHeight(text);
    }
}
