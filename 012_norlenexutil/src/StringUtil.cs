/*
 * String helpers for text display: detecting CJK ideographs, cutting a string into the units the
 * layout code measures and draws one by one, and masking the middle digits of a phone number. The
 * three are independent; SplitToStringList is what TextUtil uses to turn text into per-unit
 * FormattedText objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;

namespace norlenex.Util;

public static class StringUtil
{
    public static bool IsContainChinese(string str)
    {
        bool result = false;
        if (str == null)
        {
            return result;
        }

        var chars = str.ToCharArray();
        for (var i = 0; i < chars.Length; i++)
        {
            // Checks the CJK Unified Ideographs range U+4E00 to U+9FA5 per UTF-16 code unit; the
            // first hit returns true, and null or empty input gives false.
            if (chars[i] >= 0x4e00 && chars[i] <= 0x9fa5)
            {
                result = true;
                return result;
            }
        }

        return result;
    }

	/// <summary>
	/// Splits text into display units: a surrogate pair plus any pairs joined to it by U+200D, a
	/// run of chars that IsArabic accepts, a CRLF pair, or else one char. null gives an empty list.
	/// </summary>
	public static List<string> SplitToStringList(this string sourceString)
    {
        if (sourceString is null)
        {
            return new();
        }

        try
        {
            var splitList = new List<string>();
            for (var i = 0; i < sourceString.Length; i++)
            {
                if (char.IsHighSurrogate(sourceString[i]))
                {
                    var scale = 0;
                    // Each pass takes one surrogate pair and goes on only while the next code unit
                    // is U+200D. E.g. pair, U+200D, pair gives scale 2, 3, then 5: one unit of
                    // length 5.
                    do
                    {
                        scale += 2;
                        if (i + scale >= sourceString.Length || sourceString[i + scale] != 0x200D)
                        {
                            break;
                        }
                        scale++;
                    } while (i + scale < sourceString.Length);

                    splitList.Add(sourceString.Substring(i, scale));
                    i += scale - 1;
                    continue;
                }

                var curr = sourceString[i];
                if (curr.ToString().IsArabic())
                {
                    var arabicLength = 0;
                    // Extends the run while each next char passes IsArabic, so a whole Arabic word
                    // stays one unit.
                    do
                    {
                        arabicLength++;
                        if (i + arabicLength >= sourceString.Length)
                        {
                            break;
                        }

                        curr = sourceString[i + arabicLength];
                    }
                    while (curr.ToString().IsArabic() && i + arabicLength < sourceString.Length);

                    splitList.Add(sourceString.Substring(i, arabicLength));
                    i += arabicLength - 1;
                    continue;
                }

                // CR directly followed by LF becomes one "\r\n" unit; a lone CR or LF stays a
                // single-char unit.
                if (sourceString[i] == '\r' && i < sourceString.Length - 1 && sourceString[i + 1] == '\n')
                {
                    splitList.Add("\r\n");
                    i += 1;
                }
                else
                {
                    splitList.Add(sourceString[i].ToString());
                }
            }

            return splitList;
        }
        catch (Exception ex)
        {
            Log.Error($"Error: {ex}");
            // On any failure the error is logged and the text is split into one unit per UTF-16
            // char.
            return sourceString.Select(c => c.ToString()).ToList();
        }
    }

    public static string PhoneNumberMasking(string number, char mask = '*')
    {
        try
        {
            if (number is null)
            {
                return number;
            }

            var maskedNumberBuilder = new StringBuilder();

            var twoMaskPattern = @"(?<head>\d{3})(?<mask>\d{4})(?<tail>\d{4})";
            var fourMaskPattern = @"(?<head>\d{3})(?<mask>\d+)(?<tail>\d{3})";

            // Eleven consecutive digits keep their first 3 and last 4, e.g. "13812345678" becomes
            // "138****5678". Only the first match is masked, and text around it is copied
            // unchanged.
            if (Regex.IsMatch(number, twoMaskPattern))
            {
                var match = Regex.Match(number, twoMaskPattern);
                maskedNumberBuilder.Append(number, 0, match.Index);
                maskedNumberBuilder.Append(match.Result("${head}"));
                match.Result("${mask}").ToList().ForEach(c => maskedNumberBuilder.Append(mask));
                maskedNumberBuilder.Append(match.Result("${tail}"));
                maskedNumberBuilder.Append(number, match.Index + match.Length, number.Length - match.Index - match.Length);
            }
            else if (Regex.IsMatch(number, fourMaskPattern))
            {
                // Otherwise any run of at least 7 digits keeps its first and last 3, e.g.
                // "1234567890" becomes "123****890". Shorter input is returned as is.
                var match = Regex.Match(number, fourMaskPattern);
                maskedNumberBuilder.Append(number, 0, match.Index);
                maskedNumberBuilder.Append(match.Result("${head}"));
                match.Result("${mask}").ToList().ForEach(c => maskedNumberBuilder.Append(mask));
                maskedNumberBuilder.Append(match.Result("${tail}"));
                maskedNumberBuilder.Append(number, match.Index + match.Length, number.Length - match.Index - match.Length);
            }
            else
            {
                maskedNumberBuilder.Append(number);
            }

            var maskedNumber = maskedNumberBuilder.ToString();

            return maskedNumber;
        }
        catch (Exception ex) 
        {
            Log.Error($"Error: {ex}");
            return number;
        }
    }
}
