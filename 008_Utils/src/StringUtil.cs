/*
 * Text helpers for layout and display: a check for CJK ideographs, a splitter that cuts a string
 * into the units laid out one by one, and phone-number masking. SplitToStringList keeps together
 * surrogate pairs with their zero-width-joiner chains, runs of Arabic characters, and CR LF pairs.
 * TextUtil then measures and wraps each returned string as one piece. The splitter and the masking
 * log exceptions and fall back to a plain result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;

namespace Utils
{
    public static class StringUtil
    {
        /// <summary>
        /// 判断字符串是否包含中文
        /// </summary>

        public static bool IsContainChinese(string str)
        {
            // Only the basic CJK Unified Ideographs range is checked, so ideographs outside it,
            // including those above U+FFFF, are not counted.
            const int ChineseMin = '\u4e00'; //19968
            const int ChineseMax = '\u9fa5'; //40869

            bool result = false;
            if (str == null)
                return result;

            char[] chars = str.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] >= ChineseMin && chars[i] <= ChineseMax)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 字符串分割
        /// </summary>
        public static List<string> SplitToStringList(this string sourceString)
        {
            // Null gives an empty list, so callers can iterate without a null check.
            if (sourceString == null)
            {
                return new List<string>();
            }
            try
            {
                List<string> list = new List<string>();
                for (int i = 0; i < sourceString.Length; i++)
                {
                    // A high surrogate starts a two-char code point, and each following U+200D
                    // joiner extends the unit over the next pair. Example: X, pair A, U+200D, pair
                    // B (length 6). At i=1, count is 2; the joiner makes it 3; the loop adds 2 to
                    // reach 5; 1+5 is not below 6, so Substring(1,5) holds the whole joined
                    // sequence.
                    if (Char.IsHighSurrogate(sourceString[i]))
                    {
                        int count = 0;
                        do
                        {
                            count += 2;
                            if (i + count < sourceString.Length && sourceString[i + count] == '\u200D')
                            {
                                count++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        while (i + count < sourceString.Length);

                        list.Add(sourceString.Substring(i, count));
                        // The for loop's own i++ moves past the rest of the unit, hence count - 1.
                        i += count - 1;
                    }
                    else
                    {
                        char curChar = sourceString[i];
                        // Consecutive characters accepted by ArabicUtils.IsArabic form one unit,
                        // e.g. four Arabic letters followed by '!' give the four letters as one
                        // string and '!' as another.
                        if (ArabicUtils.IsArabic(curChar.ToString()))
                        {
                            int count = 0;
                            do
                            {
                                count++;
                                // At the end of the string, count already covers the run through
                                // the last character.
                                if (i + count >= sourceString.Length)
                                {
                                    break;
                                }
                                curChar = sourceString[i + count];
                            }
                            while (ArabicUtils.IsArabic(curChar.ToString()) && i + count < sourceString.Length);
                            list.Add(sourceString.Substring(i, count));
                            i += count - 1;
                        }
                        else if (sourceString[i] == '\r' && i < sourceString.Length - 1 && sourceString[i + 1] == '\n')
                        {
                            // CR LF stays one unit, so TextUtil.IsLineEnded sees a single break. A
                            // lone CR or LF falls to the default branch.
                            list.Add("\r\n");
                            i++;
                        }
                        else
                        {
                            list.Add(sourceString[i].ToString());
                        }

                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                // On any exception, the string is returned as single chars with no grouping.
                return sourceString.Select(c => c.ToString()).ToList();
            }



        }


        #region 手机号分星
        /// <summary>
        /// 手机号码掩码
        /// </summary>
        public static string PhoneNumberMasking(string number, char mask = '*')
        {
            try
            {
                if (number == null)
                {
                    return number;
                }
                StringBuilder sb = new StringBuilder();
                // phone1 matches the first 11 consecutive digits: 3 kept, 4 masked, 4 kept. phone2
                // needs at least 7 digits; its greedy middle backtracks to leave exactly 3 for the
                // tail.
                string phone1 = @"(?<head>\d{3})(?<mask>\d{4})(?<tail>\d{4})";
                string phone2 = @"(?<head>\d{3})(?<mask>\d+)(?<tail>\d{3})";

                if (Regex.IsMatch(number, phone1))
                {
                    Match match = Regex.Match(number, phone1);
                    // Text before and after the match is copied unchanged. Example: 'Tel
                    // 13812345678' gives 'Tel 138****5678'; with phone2, '12345678' gives
                    // '123**678'.
                    sb.Append(number, 0, match.Index);
                    sb.Append(match.Result("${head}"));
                    // One mask char is written per masked digit, so the length is preserved.
                    match.Result("${mask}").ToList().ForEach(c => sb.Append(mask));
                    sb.Append(match.Result("${tail}"));
                    sb.Append(number, match.Index + match.Length, number.Length - match.Index - match.Length);
                }
                else if (Regex.IsMatch(number, phone2))
                {
                    Match match = Regex.Match(number, phone2);
                    sb.Append(number, 0, match.Index);
                    sb.Append(match.Result("${head}"));
                    match.Result("${mask}").ToList().ForEach(c => sb.Append(mask));
                    sb.Append(match.Result("${tail}"));
                    sb.Append(number, match.Index + match.Length, number.Length - match.Index - match.Length);
                }
                else
                {
                    // With fewer than 7 consecutive digits, the input is returned unchanged.
                    sb.Append(number);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                return number;
            }
        }
        #endregion
    }
}
