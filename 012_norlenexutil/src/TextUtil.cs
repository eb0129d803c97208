/*
 * Turns text into rows or columns of per-unit FormattedText and measures them for layout. Both row
 * builders split text through StringUtil.SplitToStringList and format every unit with the same
 * typeface, size and brush. GetRows also wraps against the box width, or for Vertical its height,
 * and reorders Arabic runs. The stacked-run functions turn rows into a total length with one
 * formula shared by measuring and rendering. The remaining helpers give an underline offset and
 * the transform for a rotated slot.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Utilities;
using System;
using System.Globalization;
using System.Linq;

namespace norlenex.Util;

public static class TextUtil
{

    /// <summary>
    /// 获取实际文字换行数，用于计算最小高度
    /// </summary>
    /// <returns></returns>
    public static List<List<FormattedTextHolder>> GetTextActualRows(string text, FontFamily fontFamily, double fontSize, IBrush foreground, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch)
    {
        // 按照换行符拆分  ，保留空行（按换行符的情况）和纯空白行（如"\n   \n"）
        var textList = text.Split('\n', StringSplitOptions.None);

        var typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);

        var rows = new List<List<FormattedTextHolder>>();
        var currentRow = new List<FormattedTextHolder>();

        // Splitting only on LF leaves a preceding CR at the end of its piece; an empty line
        // becomes an empty row, and no width wrapping happens here.
        for (var j = 0; j < textList.Length; j++)
        {
            // 按照字符拆分
            var chars = StringUtil.SplitToStringList(textList[j]);

            currentRow = new List<FormattedTextHolder>();
            for (var i = 0; i < chars.Count; i++)
            {
                var currentCharFormatted = GetFormattedText(chars[i], typeface, fontSize, foreground);
                currentRow.Add(currentCharFormatted);
            }
            rows.Add(currentRow);
        }
        return rows;
    }

    /// <summary>
    /// 获取实际文字换行数，用于计算最小高度
    /// </summary>
    /// <returns></returns>
    public static List<List<FormattedTextHolder>> GetRows(double width, double height, string text, FontFamily fontFamily, double fontSize, double characterSpacing, double lineSpacing, IBrush foreground, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, TextDirection textDirection = TextDirection.Horizontal)
    {
        // 按照字符拆分
        var chars =  StringUtil.SplitToStringList(text);

        var typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
        var dictionary = new Dictionary<int, FormattedTextHolder>();
        // Each unit is formatted once and indexed by position, so the look-ahead below reuses the
        // next unit's object.
        for (var i = 0; i < chars.Count; i++)
        {
            var currentCharFormatted = GetFormattedText(chars[i], typeface, fontSize, foreground);
            dictionary[i] = currentCharFormatted;
        }
        var actualWidth = width;
        // For Vertical the wrap limit is the box height; HorizontalRotateNeg90 keeps the width.
        if(textDirection == TextDirection.Vertical)
        {
            actualWidth = height;
        }

        var rows = new List<List<FormattedTextHolder>>();
        var currentRow = new List<FormattedTextHolder>();
        rows.Add(currentRow);

        double currWidth = 0;
        for (var i = 0; i < chars.Count; i++)
        {
            var currCharFormatted = dictionary[i];

            // 换行符处理：开启新行
            if (IsLineEnded(currCharFormatted.Text))
            {
                // A line-end unit opens a new row as that row's first element and resets the
                // running length.
                currentRow = new List<FormattedTextHolder> { currCharFormatted };
                rows.Add(currentRow);
                currWidth = 0;
                continue;
            }

            currentRow.Add(currCharFormatted);

            // 计算当前字符宽度（角度转换逻辑不变）
            if (textDirection == TextDirection.HorizontalRotateNeg90 || textDirection == TextDirection.Vertical)
            {
                currWidth += currCharFormatted.Formatted.GetStackAdvance(currCharFormatted.Text, fontSize, isIgnoreZeroWidthChar: true, textDirection: textDirection);
                currWidth += characterSpacing;
            }
            else
            {
                currWidth += currCharFormatted.Formatted.GetActualWidth();
                currWidth += characterSpacing;
            }

            // The wrap test looks one unit ahead: the row breaks when the running length plus 95%
            // of the next unit's advance exceeds the limit. E.g. limit 100, running 92 and next
            // advance 10 give 101.5, so a new row starts.
            if (i < (chars.Count - 1))
            {
                var nextCharFormatted = dictionary[i + 1];

                // Horizontal look-ahead uses width without character spacing; stacked directions
                // use GetStackAdvance, which is 0 for line breaks and zero-width characters.
                double nextWidth = currWidth + nextCharFormatted.Formatted.GetActualWidth() * 0.95;
                if (textDirection == TextDirection.HorizontalRotateNeg90 || textDirection == TextDirection.Vertical)
                {
                    nextWidth = currWidth + nextCharFormatted.Formatted.GetStackAdvance(nextCharFormatted.Text, fontSize, isIgnoreZeroWidthChar: true, textDirection: textDirection) * 0.95;
                }

                // 宽度超限判断
                if (nextWidth > actualWidth)
                {
                    currWidth = 0;

                    // 创建新行
                    currentRow = new List<FormattedTextHolder>();

                    // A line end right after a wrap is moved into the fresh row and skipped, so
                    // the wrap and the break share one row.
                    if (IsLineEnded(chars[i + 1]))
                    {
                        currentRow.Add(nextCharFormatted);
                        i += 1;
                    }
                    rows.Add(currentRow);

                }
            }
        }
        // Drops empty rows, e.g. the initial row when the text is empty.
        rows = rows.Where(r => r!=null && r.Count > 0).ToList();

        var result = new List<List<FormattedTextHolder>>();

        // 遍历行列表（B）
        foreach (var row in rows)
        {
            var currentnewRow = new List<FormattedTextHolder>();

            
            // In rows holding any Arabic char, each maximal run of units that are all Arabic or
            // all spaces is buffered and appended in reverse. A run drawn left to right unit by
            // unit then comes out in right-to-left order; other units keep their place.
            if (row.Any(fmt => fmt.Text!=null && fmt.Text.ToCharArray().Any(c => c.ToString().IsArabic())))
            {
                var arabicbuffer = new List<FormattedTextHolder>();

                foreach (var fmt in row)
                {
                    if (fmt.Text==null)
                    {
                        currentnewRow.Add(fmt);

                        continue;
                    }

                    if (fmt.Text.ToCharArray().All(c => c.ToString().IsArabic()) || fmt.Text.ToCharArray().All(c => ' ' == c))
                    {
                        arabicbuffer.Add(fmt);
                        int index = row.IndexOf(fmt);

                        // 优先处理最后一位字符，临界情况单独处理
                        bool shouldReverseNow = false;
                        // The run ends at the row's last unit or when the next unit's text is null
                        // or neither all Arabic nor all spaces.
                        if (index == row.Count - 1)
                        {
                            shouldReverseNow = true;  // 最后一位字符，直接触发反转
                        }
                        else if (index < row.Count - 1)
                        {
                            // 非最后一位，检查下一位是否不符合条件
                            var nextFmt = row[index + 1];
                            bool nextIsNotValid = nextFmt.Text == null || 
                                (!nextFmt.Text.ToCharArray().All(c => c.ToString().IsArabic()) && 
                                !nextFmt.Text.ToCharArray().All(c => ' ' == c));
                            
                            if (nextIsNotValid)
                            {
                                shouldReverseNow = true;
                            }
                        }

                        // 满足任一条件：执行反转并添加
                        if (shouldReverseNow)
                        {
                            arabicbuffer = arabicbuffer.AsEnumerable().Reverse().ToList();
                            currentnewRow.AddRange(arabicbuffer);
                            arabicbuffer = new List<FormattedTextHolder>(); // 清空暂存列表
                        }
                        
                        continue;
                    }

                    currentnewRow.Add(fmt);
                }

                result.Add(currentnewRow);
            }
            else
            {
                currentnewRow.AddRange(row);
                result.Add(currentnewRow);
            }
        }

        return result;
    }

    /// <summary>
    /// 获取所需文字格式化对象（Text和Formatted）
    /// </summary>
    /// <param name="text"></param>
    /// <param name="typeface"></param>
    /// <param name="fontSize"></param>
    /// <param name="foreground"></param>
    /// <returns></returns>
    private static FormattedTextHolder GetFormattedText(string text, Typeface typeface, double fontSize, IBrush foreground)
    {
        // Every unit is laid out left to right in the current culture; any right-to-left order
        // comes from GetRows reversing units.
        return new FormattedTextHolder(text, new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground));
    }

    /// <summary>
    /// 检查是否换行符
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static bool IsLineEnded(string text)
    {
        // True for any text containing LF, CRLF units included.
        return text != null && text.Contains('\n');
    }

    public static FormattedTextHolder GetTestFormattedText(FontFamily fontFamily, double fontSize, IBrush foreground, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, string testText = "宽")
    {
        var typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);

        return GetFormattedText(testText, typeface, fontSize, foreground);
    }

    public static double GetUnderlinePosition(Typeface typeface, double fontSize)
    {
        // A throwaway layout of a fixed sample supplies the typeface's baseline at this size.
        var dummyText = new TextLayout(
            text: "Test",
            typeface: typeface,
            fontSize: fontSize,
            foreground: Brushes.Black
        );

        // 从第一行获取基线量
        double baseline = dummyText.Baseline;

        return CalculateUnderlineOffset(typeface, fontSize, baseline);
    }

    private static double CalculateUnderlineOffset(Typeface typeface, double fontSize, double baseline)
    {
        // Offset below the baseline is 10% of font size, 12% from SemiBold up, then ×1.1 for
        // italic: size 20 bold italic gives 20 × 0.12 × 1.1 = 2.64.
        double offset = fontSize * 0.1;

        // 粗体字体调整
        if (typeface.Weight >= FontWeight.SemiBold)
        {
            offset = fontSize * 0.12;
        }

        // 斜体字体调整
        if (typeface.Style == FontStyle.Italic)
        {
            offset *= 1.1;
        }

        return baseline + offset;
    }

    /// <summary>
    /// 从"每个字形 em 推进 + 末字视觉占位"推出栈方向总长。
    /// 用于测量与渲染两条路径共用，避免公式在多处各自实现导致的漂移。
    /// </summary>
    public static double GetStackedRunLengthFromMetrics(
        int glyphCount,
        double emAdvance,
        double lastVisualAdvance,
        double characterSpacing)
    {
        // Every unit but the last advances one em plus spacing; the last takes the larger of em
        // and its visual extent. E.g. 3 units, em 12, last extent 14, spacing 2 give 2 × 14 + 14 =
        // 42; with lastVisualAdvance 0 the last takes 12, giving 40.
        if (glyphCount <= 0)
        {
            return 0;
        }

        double lastExtent = lastVisualAdvance > 0
            ? Math.Max(emAdvance, lastVisualAdvance)
            : emAdvance;

        // A single unit gets no spacing, only its own extent.
        if (glyphCount == 1)
        {
            return lastExtent;
        }

        return (glyphCount - 1) * (emAdvance + characterSpacing) + lastExtent;
    }

    public static Matrix CreateRotateNeg90SlotMatrix(double slotX, double slotY, double cross)
    {
        // Matrices apply left to right: (x, y) rotates to (y, −x), shifts down by cross, then
        // moves to the slot, ending at (slotX + y, slotY + cross − x). A run of length cross along
        // x thus fills slotY to slotY + cross, read bottom to top.
        return Matrix.CreateRotation(-Math.PI / 2)
             * Matrix.CreateTranslation(0, cross)
             * Matrix.CreateTranslation(slotX, slotY);
    }

    public static double GetVerticalLayoutHeight(IReadOnlyList<IReadOnlyList<FormattedTextHolder>>? columns, double fontSize, double characterSpacing)
    {
        // Height of a vertical block is its longest column.
        return GetMaxStackedRunLength(columns, fontSize, characterSpacing, TextDirection.Vertical);
    }

    public static double GetRotateNeg90LayoutWidth(IReadOnlyList<IReadOnlyList<FormattedTextHolder>>? rows, double fontSize, double characterSpacing)
    {
        return GetMaxStackedRunLength(rows, fontSize, characterSpacing, TextDirection.HorizontalRotateNeg90);
    }

    public static double GetStackedRunLength(IReadOnlyList<FormattedTextHolder>? glyphs, double fontSize, double characterSpacing, TextDirection textDirection)
    {
        if (glyphs == null || glyphs.Count == 0)
        {
            return 0;
        }

        var last = glyphs[^1];
        // The last unit's height feeds the end extent; it is 0 when that unit is a line break or
        // zero-width character.
        double lastVisualAdvance = FormattedTextExtend.GetActualHeight(last.Formatted, last.Text, isIgnoreZeroWidthChar: true);

        double emAdvance = fontSize;
        // The em comes from the first unit only when there are several, and a zero result, e.g. a
        // leading line break, keeps fontSize. For the two stacked directions GetStackAdvance
        // otherwise returns fontSize anyway.
        if (glyphs.Count > 1)
        {
            double measured = FormattedTextExtend.GetStackAdvance(
                glyphs[0].Formatted, glyphs[0].Text, fontSize,
                isIgnoreZeroWidthChar: true, textDirection: textDirection);
            if (measured > 0)
            {
                emAdvance = measured;
            }
        }

        return GetStackedRunLengthFromMetrics(glyphs.Count, emAdvance, lastVisualAdvance, characterSpacing);
    }

    private static double GetMaxStackedRunLength(IReadOnlyList<IReadOnlyList<FormattedTextHolder>>? runs, double fontSize, double characterSpacing, TextDirection textDirection)
    {
        if (runs == null || runs.Count == 0)
        {
            return 0;
        }

        double maxLen = 0;
        // Null or empty runs are skipped, so the result is the longest run, or 0 if none.
        foreach (var glyphs in runs)
        {
            if (glyphs == null || glyphs.Count == 0)
            {
                continue;
            }
            double runLen = GetStackedRunLength(glyphs, fontSize, characterSpacing, textDirection);
            if (runLen > maxLen)
            {
                maxLen = runLen;
            }
        }
        return maxLen;
    }
}
