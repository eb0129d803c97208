/*
 * Breaks text into WPF FormattedText pieces for custom drawing, one piece per unit from
 * StringUtil.SplitToStringList. GetTextActualRows follows only the explicit line breaks. GetRows
 * also wraps to a given extent, starting a new row whenever the next piece would overflow, and
 * then reverses runs of Arabic and space pieces within each row. GetFormattedText builds every
 * piece, FormattedTextExtend supplies the width and height used for measuring, and TextDirection
 * selects which of the two a row's length is counted in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace Utils
{
    public static class TextUtil
    {
        public static List<List<FormattedText>> GetTextActualRows(
            string text,
            FontFamily fontFamily,
            double fontSize,
            Brush foreground,
            FontStyle fontStyle,
            FontWeight fontWeight,
            FontStretch fontStretch,
            TextFormattingMode textFormattingMode = TextFormattingMode.Display)
        {
            // Splitting only on '\n' leaves a CR inside its line, where it becomes a piece of its
            // own. An empty line gives an empty row, and no wrapping is applied, so each row is a
            // whole source line.
            var sourceRows = text.Split('\n');
            Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
            List<List<FormattedText>> rows = new List<List<FormattedText>>();
            List<FormattedText> firstRow = new List<FormattedText>();

            for (int j = 0; j < sourceRows.Length; j++)
            {
                List<string> chardAl = sourceRows[j].SplitToStringList();

                firstRow = new List<FormattedText>();
                for (int i = 0; i < chardAl.Count; i++)
                {
                    var tmpFmt = GetFormattedText(chardAl[i], typeface, fontSize, foreground, textFormattingMode);

                    firstRow.Add(tmpFmt);
                }

                rows.Add(firstRow);
            }



            return rows;
        }


        /// <param name="width">可用宽度</param>
        public static List<List<FormattedText>> GetRows(
            double width,
            double height,
            string text,
            FontFamily fontFamily,
            double fontSize,
            double characterSpacing,
            double lineSpacing,
            Brush foreground,
            FontStyle fontStyle,
            FontWeight fontWeight,
            FontStretch fontStretch,
            TextFormattingMode textFormattingMode = TextFormattingMode.Display,
            TextDirection textDirection = TextDirection.Horizontal)
        {
            // Unlike GetTextActualRows, line breaks stay in the unit list here; a unit containing
            // '\n' later starts a new row and sits first in it.
            List<string> chardAl = StringUtil.SplitToStringList(text);
            Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
            // Every piece is measured once up front and keyed by unit index, so the lookahead
            // below reads the next piece without building it again.
            Dictionary<int, FormattedText> allFmts = new Dictionary<int, FormattedText>();

            for (int i = 0; i < chardAl.Count; i++)
            {
                FormattedText tmpFmt = GetFormattedText(chardAl[i], typeface, fontSize, foreground, textFormattingMode);
                allFmts[i] = tmpFmt;
            }

            // Vertical text is checked against the height. HorizontalRotateNeg90 measures piece
            // heights but still checks against the width.
            double testWidth = width;
            if (textDirection == TextDirection.Vertical)
            {
                testWidth = height;
            }

            List<List<FormattedText>> rows = new List<List<FormattedText>>();
            List<FormattedText> firstRow = new List<FormattedText>();
            rows.Add(firstRow);
            double rowWidth = 0;
            for (int i = 0; i < chardAl.Count; i++)
            {
                FormattedText fmt = allFmts[i];
                // Breaks never add to rowWidth; the new row starts at 0 with the break piece in
                // it.
                if (IsLineEnded(fmt.Text))
                {
                    firstRow = new List<FormattedText>();
                    firstRow.Add(fmt);
                    rows.Add(firstRow);
                    rowWidth = 0;
                    continue;
                }

                firstRow.Add(fmt);
                // The advance along the row is the piece height for rotated and vertical text,
                // with breaks and zero-width marks counting 0, and otherwise the width including
                // trailing spaces. characterSpacing is added after every piece.
                if (textDirection == TextDirection.HorizontalRotateNeg90)
                {
                    rowWidth += fmt.GetActualHeight(true);
                    rowWidth += characterSpacing;
                }
                else if (textDirection == TextDirection.Vertical)
                {
                    rowWidth += fmt.GetActualHeight(true);
                    rowWidth += characterSpacing;
                }
                else
                { 
                    rowWidth += fmt.GetActualWidth();
                    rowWidth += characterSpacing;
                }

                //预判下一个字符时候是否换行
                if (i < chardAl.Count - 1)
                {
                    // Lookahead: the row wraps before the next piece if 95% of its extent would
                    // pass the limit. Example: limit 100, spacing 2, pieces 30 wide: rowWidth goes
                    // 32, 64, 96, and 96+28.5 = 124.5 > 100, so three pieces fit per row. A piece
                    // is never split, so one wider than the limit still gets a row of its own.
                    var nextFmt = allFmts[i + 1];

                    double nextRowWidth = rowWidth + nextFmt.GetActualWidth()*0.95;
                    if (textDirection == TextDirection.HorizontalRotateNeg90)
                    {
                        nextRowWidth = rowWidth + nextFmt.GetActualHeight(true)*0.95;
                    }
                    else if (textDirection == TextDirection.Vertical)
                    {
                        nextRowWidth = rowWidth + nextFmt.GetActualHeight(true)*0.95;
                    }

                    if (nextRowWidth > testWidth)
                    {
                        rowWidth = 0;

                        firstRow = new List<FormattedText>();
                        // When the wrap falls on a line break, the break is moved into the new row
                        // and skipped, so the wrap and the break make one row change instead of
                        // two.
                        if (IsLineEnded(chardAl[i + 1]))
                        {
                            firstRow.Add(nextFmt);
                            i++;
                        }
                        rows.Add(firstRow);
                        continue;
                    }

                }
            }
            // Drops empty rows, e.g. the initial row when the text starts with a break, or the
            // only row of empty text, which leaves no rows at all.
            rows = rows.Where(r => r != null && r.Count > 0).ToList();

            //处理阿拉伯语额特殊情况
            var resortRows = new List<List<FormattedText>>();
            foreach (var row in rows)
            {
                List<FormattedText> tmpRow = new List<FormattedText>();


                // Only rows with at least one Arabic character are reordered; other rows are
                // copied as they are.
                if (row.Any(fmt => fmt.Text != null && fmt.Text.ToCharArray().Any(c => ArabicUtils.IsArabic(c.ToString()))))
                {
                    List<FormattedText> tmpFmts = new List<FormattedText>();
                    foreach (var fmt in row)
                    {
                        // Pieces made only of Arabic characters or only of spaces are collected
                        // into a run instead of being appended at once.
                        if (fmt.Text != null &&
                            (fmt.Text.ToCharArray().All(c => ArabicUtils.IsArabic(c.ToString())) ||
                             fmt.Text.ToCharArray().All(c => ' ' == c)))
                        {
                            tmpFmts.Add(fmt);

                            // IndexOf finds this piece by reference, and since each piece is a
                            // separate instance, the index is this piece's own position.
                            int nextIndex = row.IndexOf(fmt);

                            bool isNeedResort = false;

                            if (nextIndex == row.Count - 1)
                            {
                                isNeedResort = true;
                            }
                            else if (nextIndex < row.Count - 1)
                            {
                                var nextFmt = row[nextIndex + 1];
                                if (nextFmt.Text == null || !(nextFmt.Text.ToCharArray().All(c => ArabicUtils.IsArabic(c.ToString())) ||
                                                              nextFmt.Text.ToCharArray().All(c => ' ' == c)))
                                {
                                    isNeedResort = true;
                                }
                            }

                            // The run ends at the row's end, or before a piece that is neither
                            // Arabic nor spaces; it is then reversed and appended. Example: [A1, '
                            // ', A2, 'x'] becomes [A2, ' ', A1, 'x'].
                            if (isNeedResort)
                            {
                                tmpFmts = Enumerable.Reverse(tmpFmts).ToList();
                                tmpRow.AddRange(tmpFmts);
                                tmpFmts = new List<FormattedText>();
                                continue;
                            }
                            continue;
                        }

                        tmpRow.Add(fmt);
                    }
                }
                else
                {
                    tmpRow.AddRange(row);
                }

                resortRows.Add(tmpRow);
            }

            return resortRows;
        }

        private static FormattedText GetFormattedText(
            string text,
            Typeface typeface,
            double fontSize,
            Brush foreground,
            TextFormattingMode textFormattingMode)
        {
            // Pieces whose first char is below 256, such as ASCII letters, always use Ideal
            // formatting. Other pieces keep the caller's mode, which defaults to Display.
            if (text != null && text.Length > 0 && text[0] < 256)
            {
                textFormattingMode = TextFormattingMode.Ideal;
            }

            // FlowDirection is always LeftToRight; the Arabic reordering in GetRows moves whole
            // pieces and does not change order inside them.
            FormattedText fmt = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                fontSize,
                foreground,
                numberSubstitution: null, textFormattingMode: textFormattingMode);

            return fmt;
        }

        /// <summary>
        /// True for '\n' and for the CR LF unit; a lone '\r' does not count.
        /// </summary>
        public static bool IsLineEnded(string text)
        {
            return text != null && text.Contains('\n');
        }

        /// <summary>
        /// Builds one FormattedText for a sample string, one CJK character by default, with the
        /// given font settings.
        /// </summary>
        public static FormattedText GetTestFormattedText(
            FontFamily fontFamily,
            double fontSize,
            Brush foreground,
            FontStyle fontStyle,
            FontWeight fontWeight,
            FontStretch fontStretch,
            TextFormattingMode textFormattingMode,
            string testText = "宽")
        {
            Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
            FormattedText fmt = GetFormattedText(testText, typeface, fontSize, foreground, textFormattingMode);

            return fmt;
        }
    }


    public static class FormattedTextExtend
    {
        public static double GetActualWidth(this FormattedText formattedText)
        {
            // WidthIncludingTrailingWhitespace, unlike Width, gives a piece made only of spaces
            // its real advance instead of 0.
            return formattedText.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// 获取真实高度
        /// 注意:字符有些文字有高度,文字那不同字体并不会统一这些文字的高,最终导致同一样式不同段落高度不一
        /// </summary>
        /// <param name="isIgnoreZeroWidthChar">忽略零宽字符高度</param>
        public static double GetActualHeight(this FormattedText formattedText, bool isIgnoreZeroWidthChar = false)
        {
            double height = formattedText.Height;

            if (isIgnoreZeroWidthChar)
            {

                //零宽字符：
                //（1）U+200B：零宽度空格
                //（2）U+200C：零宽度非连字符
                //（3）U+200D：零宽度连字符
                //（4）U+200E：从左至右标记
                //（5）U+200F：从右至左标记
                //（6）U+FEFF：零宽度非中断空格
                string rgx = @"[\r\n\u200B-\u200F\uFEFF]";
                // A match anywhere in the text sets the height to 0, so break pieces and
                // zero-width marks add nothing to a row's length in GetRows.
                bool noPrint = Regex.Match(formattedText.Text, rgx).Success;
                if (noPrint)
                {
                    height = 0;
                }
            }

            return height;
        }
    }


    /// <summary>
    /// 控件文字排版方向
    /// </summary>
    public enum TextDirection
    {
        /// <summary>
        /// 正向水平
        /// </summary>
        Horizontal,
        /// <summary>
        /// 旋转90度
        /// </summary>
        HorizontalRotateNeg90,
        ///竖排文字
        Vertical,

    }
}
