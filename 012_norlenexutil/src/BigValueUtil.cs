/*
 * Increments the last number inside a text by a decimal delta while keeping the surrounding text,
 * the width of the integer part and the number of decimals. The number is scanned from the right
 * end, and both it and the delta are scaled to integers so BigInteger can add them exactly.
 * DeScale puts the decimal point back. ExpandExponent turns exponent-form strings for the delta
 * into plain digits first.
 */
using System;
using System.Globalization;
using System.Numerics;

namespace norlenex.Util
{
    public class BigValueUtil
    {
        /// <summary>
        /// Returns an empty string for null or blank text, and returns the text unchanged when it
        /// contains no digit.
        /// </summary>
        public string Add(string text, double delta)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }
            string temp = text;
            int? beginIndex = null;
            int? firstPlaceIndex  = null;
            int pointCount = 0;
            int? pointIndex = null;
            // Scans from the end: the first digit found becomes the end of the number, and the
            // scan runs left over digits and one '.', stopping at a second '.' or any other
            // character. Example: "Item009.5" gives the number "009.5" with prefix "Item".
            for (int i = temp.Length - 1; i >= 0; i--)
            {
                char ch = temp[i];
                if (beginIndex == null)
                {
                    if (ch >= '0' && ch <= '9')
                    {
                        beginIndex = i;
                        firstPlaceIndex = i;
                    }
                }
                else
                {
                    if (ch >= '0' && ch <= '9')
                    {
                        firstPlaceIndex = i;
                    }
                    else if (ch == '.')
                    {
                        pointCount++;
                        if (pointCount > 1)
                        {
                            break;
                        }
                        pointIndex = i;
                    }
                    else break;
                }
            }
            if (firstPlaceIndex != null && beginIndex != null)
            {
                const int max = 20;
                if (pointIndex != null)
                {
                    // Limits the number to 20 decimals, which keeps alreadyScale at no more than
                    // 10^20, a value a double holds exactly, so the cast to BigInteger below is
                    // exact.
                    if (beginIndex.Value - pointIndex.Value > max)
                    {
                        beginIndex = pointIndex.Value + max;
                    }
                }

                if (firstPlaceIndex > 0)
                {
                    // A '-' is treated as a sign only when it is the first character of the text:
                    // "-5" is negative, but in "A-5" the '-' stays in the prefix.
                    if (temp[firstPlaceIndex.Value - 1] == '-')
                    {
                        if (firstPlaceIndex.Value == 1)
                        {
                            firstPlaceIndex = firstPlaceIndex.Value - 1;
                        }
                    }
                }

                var numText = temp.Substring(firstPlaceIndex.Value, beginIndex.Value - firstPlaceIndex.Value + 1);
                double alreadyScale = 1;
                int alreadyPointLength = 0;
                int numPlaceCount = numText.Length;
                int index = numText.IndexOf(".");
                if (index >= 0)
                {
                    alreadyPointLength = numText.Length - index - 1;
                    alreadyScale = Math.Pow(10, alreadyPointLength);
                    numPlaceCount = index;
                }

                if (numText.StartsWith("-"))
                {
                    numPlaceCount--;
                }

                numText = numText.Replace(".", "");
                double deltaScale = 1;
                // Invariant ToString can yield forms such as "1E-05" for small deltas, which
                // BigInteger.Parse could not read without expansion.
                string deltaString = ExpandExponent(delta.ToString(CultureInfo.InvariantCulture));
                int deltaPoingLength = 0;
                int deltaIndex = deltaString.IndexOf(".");
                if (deltaIndex >= 0)
                {
                    deltaPoingLength = deltaString.Length - deltaIndex - 1;
                    deltaScale = Math.Pow(10, deltaPoingLength);
                }
                if (BigInteger.TryParse(numText, out var num))
                {
                    // Both operands are brought to a common scale of 10^(a+d), where a and d are
                    // their decimal counts. Example: 1.5 + 0.25 becomes 15*100 + 25*10 = 1750,
                    // which has three decimals.
                    num *= BigInteger.Pow(10, deltaPoingLength);
                    BigInteger bigInteger = BigInteger.Parse(deltaString.Replace(".", ""), CultureInfo.InvariantCulture) *
                                            (BigInteger)alreadyScale;
                    num += bigInteger;
                    int desicalPlace = alreadyPointLength + deltaPoingLength;
                    string aimNumText = num.ToString();

                    aimNumText = DeScale(aimNumText, desicalPlace);

                    int wholearoundplace = aimNumText.Length;
                    var indexPoint = aimNumText.IndexOf(".");
                    if (indexPoint >= 0) wholearoundplace = indexPoint;
                    // Keeps the integer width of the input by padding with zeros after any sign.
                    // Example: "009.5" + 1 gives "10.5", which is padded to "010.5".
                    if (wholearoundplace < numPlaceCount)
                    {
                        for (int i = 0; i < numPlaceCount - wholearoundplace; i++)
                        {
                            if (aimNumText.StartsWith("-"))
                            {
                                aimNumText = aimNumText.Insert(1, "0");
                            }
                            else
                            {
                                aimNumText = "0" + aimNumText;
                            }
                        }
                    }

                    int maxPointLength = alreadyPointLength;
                    if (deltaPoingLength > maxPointLength)
                    {
                        maxPointLength = deltaPoingLength;
                    }
                    if (maxPointLength > 0)
                    {
                        // Drops the decimals beyond the larger of the two original counts; these
                        // are always the zeros added by the common scale, so "1.750" becomes
                        // "1.75".
                        int mm = aimNumText.Length - aimNumText.IndexOf(".") - 1 - maxPointLength;
                        mm = aimNumText.Length - mm;
                        aimNumText = aimNumText.Substring(0, mm);
                    }
                    string history1="";
                    string history2="";
                    if (firstPlaceIndex.Value > 0)
                    {
                        history1 = temp.Substring(0, firstPlaceIndex.Value);
                    }

                    if (beginIndex.Value < temp.Length - 1)
                    {
                        history2 = temp.Substring(beginIndex.Value + 1, temp.Length - beginIndex.Value - 1);
                    }
                    // The prefix and suffix around the number are put back unchanged.
                    return history1 + aimNumText + history2;
                }
            }

            // Reached when no digit was found or the digits did not parse.
            return text;
        }
        /// <summary>
        /// Inserts a point index digits from the right, padding with zeros as needed. Example:
        /// ("-5", 2) becomes "05", then ".05", then "0.05", and finally "-0.05".
        /// </summary>
        static string DeScale(string stringValue, int index)
        {
            if (index <= 0)
            {
                return stringValue;
            }
            string heading = string.Empty;
            if (stringValue.StartsWith("-"))
            {
                heading = "-";
                stringValue = stringValue.Substring(1);
            }

            if (stringValue.Length < index)
            {
                int complementCount = index - stringValue.Length;
                for (int i = 0; i < complementCount; i++)
                {
                    stringValue = "0" + stringValue;
                }
            }

            int position = stringValue.Length - index;
            stringValue = stringValue.Insert(position, ".");
            if (stringValue.StartsWith("."))
            {
                stringValue = "0" + stringValue;
            }
            stringValue = heading + stringValue;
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
            // int.Parse accepts the "+20" and "-05" forms that double formatting produces after
            // 'E'.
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
            // Example: "1E-05" gives intLength 1 - 5 = -4, which becomes "0.00001"; "1.5E+20"
            // gives intLength 21, which becomes "15" followed by 19 zeros.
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
