/*
 * Adds a number to the last run of digits inside arbitrary text, keeping the surrounding text and
 * the number's digit layout. Add finds the number by scanning from the right. It then brings both
 * operands to BigInteger at a common decimal scale so the sum is exact. DeScale puts the point
 * back, and surplus fraction digits are trimmed. ExpandExponent first turns delta's
 * exponent-notation string into plain digits, which the digit handling needs.
 */
using System;
using System.Globalization;
using System.Numerics;


namespace Utils
{
    public class BigValueUtil
    {
        public string Add(string text, double delta)
        {
            // Null, empty or whitespace-only text gives an empty string. Text with no digits, or a
            // number BigInteger cannot parse, comes back unchanged.
            if (String.IsNullOrWhiteSpace(text)) return String.Empty;
            string begin = text;
            int? start = null;
            int? end = null;
            int dotCount = 0;
            int? dotStart = null;
            // start becomes the index of the rightmost digit, and end moves left over digits. One
            // dot is allowed inside; a second dot or any other character stops the scan, so
            // "1.2.3" yields "2.3".
            for (int i = begin.Length - 1; i >= 0; i--)
            {
                char c = begin[i];
                if (start == null)
                {
                    if (c >= '0' && c <= '9')
                    {
                        start = i;
                        end = i;
                    }

                }
                else
                {
                    if (c >= '0' && c <= '9')
                    {
                        end = i;
                        continue;
                    }
                    else if (c == '.')
                    {
                        dotCount++;
                        if (dotCount > 1)
                        {
                            break;
                        }
                        dotStart = i;
                        continue;


                    }
                    else
                        break;
                }
            }

            if (end != null && start != null)
            {
                // The number used for the sum ends 20 digits after the dot; any digits past that
                // stay in the trailing text.
                if (dotStart != null && start - dotStart > 20)
                {
                    start = dotStart + 20;
                }
                // A minus counts as the sign only when it is the very first character of text, as
                // in "-5px". In "a-5" it stays in the prefix and 5 is treated as positive.
                if (end > 0 && begin[(int)end - 1] == '-' && end == 1)
                {
                    end = end - 1;
                }
                var value = begin.Substring((int)end, (int)(start - end + 1));


                double scaleTimes = 1;
                int realScale = 0;
                int intValueCount = value.Length;
                int dotIndex = value.IndexOf(".");

                if (dotIndex >= 0)
                {
                    // realScale counts fraction digits and intValueCount counts integer digits
                    // without the sign, so "1.25" gives 2 and 1.
                    realScale = value.Length - dotIndex - 1;
                    scaleTimes = Math.Pow(10, realScale);
                    intValueCount = dotIndex;
                }
                if (value.StartsWith("-"))
                    intValueCount--;
                string stringValue = value.Replace(".", "");

                double deltaTimes = 1;
                string stringDelta = ExpandExponent(delta.ToString(CultureInfo.InvariantCulture));

                int deltaRealScale = 0;
                int deltaDotIndex = stringDelta.IndexOf(".");
                if (deltaDotIndex >= 0)
                {
                    deltaRealScale = stringDelta.Length - deltaDotIndex - 1;
                    deltaTimes = Math.Pow(10, deltaRealScale);
                }
                BigInteger firstInt;
                // Worked example with "w=1.25cm" and delta 0.5: 125 is scaled by 10 to 1250 and 5
                // by 100 to 500. The sum 1750 at scale 3 becomes "1.750", and trimming to max(2,
                // 1) = 2 fraction digits gives "w=1.75cm".
                if (BigInteger.TryParse(stringValue, out firstInt))
                {
                    // Each operand is multiplied by the other's power of ten, so both share scale
                    // realScale + deltaRealScale.
                    firstInt = firstInt * BigInteger.Pow(10, deltaRealScale);

                    BigInteger bigDelta = BigInteger.Parse(stringDelta.Replace(".", ""), CultureInfo.InvariantCulture);
                    bigDelta = bigDelta * (BigInteger)scaleTimes;


                    firstInt = firstInt + bigDelta;
                    int newScale = realScale + deltaRealScale;

                    string ret = firstInt.ToString();
                    ret = DeScale(ret, newScale);

                    int retIntCount = ret.Length;

                    int retDotIndex = ret.IndexOf(".");
                    if (retDotIndex >= 0)
                    {
                        retIntCount = retDotIndex;
                    }

                    // Keeps the original integer width: "007" plus 1 gives "8", which is padded
                    // back to "008".
                    if (retIntCount < intValueCount)
                    {
                        for (int i = 0; i < intValueCount - retIntCount; i++)
                        {
                            if (ret.StartsWith("-"))
                            {
                                ret = ret.Insert(1, "0");
                            }
                            else
                            {
                                ret = "0" + ret;
                            }

                        }

                    }
                    // The exact sum needs at most max(realScale, deltaRealScale) fraction digits,
                    // so the digits cut below are zeros.
                    int realScaleFinally = realScale;
                    if (deltaRealScale > realScaleFinally) realScaleFinally = deltaRealScale;
                    if (realScaleFinally > 0)
                    {
                        int decIndex = ret.Length - ret.IndexOf(".") - 1 - realScaleFinally;
                        decIndex = ret.Length - decIndex;
                        ret = ret.Substring(0, decIndex);

                    }

                    string forward = "";
                    string outFix = "";
                    if (end > 0)
                    {
                        forward = begin.Substring(0, (int)end);
                    }
                    if (start < begin.Length - 1)
                    {
                        outFix = begin.Substring((int)start + 1, begin.Length - (int)start - 1);
                    }
                    return forward + ret + outFix;

                }

            }
            return text;
        }



        /// <summary>
        /// Inserts a point index digits from the right, left-padding with zeros and keeping a
        /// leading minus. For example, ("-5", 3) gives "-0.005". An index of zero or less returns
        /// the string unchanged.
        /// </summary>
        private static string DeScale(String stringValue, int index)
        {
            if (index <= 0) return stringValue;
            string pre = String.Empty;
            if (stringValue.StartsWith("-"))
            {
                pre = "-";
                stringValue = stringValue.Substring(1);
            }
            if (stringValue.Length < index)
            {
                int delta = index - stringValue.Length;
                for (int i = 0; i < delta; i++)
                {
                    stringValue = "0" + stringValue;
                }
            }
            int dotIndex = stringValue.Length - index;
            stringValue = stringValue.Insert(dotIndex, ".");
            if (stringValue.StartsWith("."))
            {
                stringValue = "0" + stringValue;
            }
            stringValue = pre + stringValue;
            return stringValue;
        }

        /// <summary>
        /// Writes a number given in exponent notation, such as "1.5E-05", as plain digits.
        /// </summary>
        private static string ExpandExponent(string value)
        {
            int e = value.IndexOf('E');
            if (e < 0)
            {
                return value;
            }
            int exponent = int.Parse(value.Substring(e + 1), CultureInfo.InvariantCulture);
            string mantissa = value.Substring(0, e);
            string sign = string.Empty;
            if (mantissa.StartsWith("-"))
            {
                sign = "-";
                mantissa = mantissa.Substring(1);
            }
            int point = mantissa.IndexOf('.');
            string digits = mantissa.Replace(".", "");
            // intLength is where the point falls after the shift. "1.5E-05" gives 1 - 5 = -4, so
            // four zeros follow "0." and the result is "0.000015". "1.5E+20" gives 21, so "15" is
            // followed by 19 zeros.
            int intLength = (point >= 0 ? point : mantissa.Length) + exponent;
            if (intLength <= 0)
            {
                return sign + "0." + new string('0', -intLength) + digits;
            }
            if (intLength >= digits.Length)
            {
                return sign + digits + new string('0', intLength - digits.Length);
            }
            return sign + digits.Substring(0, intLength) + "." + digits.Substring(intLength);
        }
    }
}
