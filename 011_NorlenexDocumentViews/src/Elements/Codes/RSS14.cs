/*
 * Encodes a 13 or 14 digit number as an RSS-14 bar pattern. The private static Encode splits the
 * first 13 digits into a left and a right half and splits each half into an outer and an inner
 * character value. RSSUtils.gs1_getRSSwidths turns each value into two sets of four element
 * widths. A weighted parity over all the widths then picks two three-width groups from leftParity.
 * The public Encode expands the resulting 42 widths into modules, and IsValid checks the input,
 * treating a 14th digit as a check digit.
 */
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Elements.Tables;
using norlenex.Util;
using System.Collections.Generic;

namespace Norlenex.Document.Views.Elements.Codes
{

    //RSS14码
    public class RSS14 : BarCode
    {
        /// <summary>
        /// Read in rows of six. For row start j, entry j+5 is the size of that row's value range
        /// and j+4 splits a value into an odd and an even part. Entries j and j+1 are passed as n
        /// and maxWidth for the odd widths, and j+2 and j+3 are passed the same way for the even
        /// widths.
        /// </summary>
        private static readonly int[] tbl154 = {
            10, 7, 5, 2, 4, 336, 8, 5, 7, 4, 20, 700, 6, 3, 9, 6, 48, 480, 4, 1, 11, 8, 81, 81
        };

        private static readonly int[] tbl164 = {
            12, 8, 4, 1, 1, 161, 10, 6, 6, 3, 10, 800, 8, 4, 8, 5, 34, 1054, 6, 3, 10, 6, 70, 700, 4, 1, 12, 8, 126, 126
        };

        /// <summary>
        /// Nine rows of three widths; the final parity selects one row for each of the two
        /// three-width groups.
        /// </summary>
        private static readonly int[] leftParity = new[]
        {
            3, 8, 2, 3, 5, 5, 3, 3, 7, 3,
            1, 9, 2, 7, 4, 2, 5, 6, 2, 3,
            8, 1, 5, 7, 1, 3, 9
        };

        /// <summary>
        /// Per-width weights in the parity sum for the left half's characters; rightWeights plays
        /// the same role for the right half.
        /// </summary>
        private static readonly int[] leftWeights = new[]
        {
            1, 3, 9, 27, 2, 6, 18, 54, 4, 12,
            36, 29, 8, 24, 72, 58
        };

        private static readonly int[] rightWeights = new[]
        {
            16, 48, 65, 37, 32, 17, 51, 74, 64, 34,
            23, 69, 49, 68, 46, 59
        };

        /// <summary>
        /// LEFT_MUL splits the number into halves, SEMI_MUL splits each half into outer and inner
        /// values, and PARITY_MOD bounds the running parity.
        /// </summary>
        private const int LEFT_MUL = 4537077;
        private const int SEMI_MUL = 1597;
        private const int PARITY_MOD = 79;

        #region Constructors

        public RSS14(string text)
                : base(text)
        {
        }

        #endregion Constructors

        private static int[] Encode(string text)
        {
            // A 14th digit, the check digit accepted by IsValid, is dropped here; fewer than 13
            // characters make Substring throw.
            text = text.Substring(0, 13);
            int i = 0;
            int v1, v2, v3, v4, parity;
            long val1, val2, div_result, mod_result, div_result2;

            int j = 0;
            long subtext = long.Parse(text);

            // Holds the 42 widths in left-to-right order. The fixed 1s sit at 11, 12, 29 and 30,
            // the parity groups at 8–10 and 31–33, and the four characters fill the remaining
            // slots.
            int[] s = new int[42];
            s[11] = 1;
            s[12] = 1;
            s[29] = 1;
            s[30] = 1;

            // Left half value. A number below 4537077 gives 0 here, and all of it then goes to the
            // right half through val2.
            val1 = val2 =
                subtext / LEFT_MUL;

            // Outer character value of the left half; what remains after removing it times
            // SEMI_MUL becomes the inner character further down.
            div_result =
            div_result2 =
                    val1 / SEMI_MUL;

            j = 0;

            // Finds the table row by reducing the value by each row's range size until it fits.
            // For example, 200 passes the first row's 161, leaves 39 and stops at j = 6. That
            // row's divisor of 10 then gives an odd value of 3 and an even value of 9.
            for (; div_result >= tbl164[j + 5]; div_result -=
                tbl164[j + 5], j += 6)
                ;

            v1 = tbl164[j];
            v2 = tbl164[j + 1];
            int val = (int)(div_result / tbl164[j + 4]);

            mod_result = val;
            // Odd widths pass noNarrow 1 and even widths pass 0, which in gs1_getRSSwidths turns
            // the narrow-element correction off and on respectively.
            var widths = RSSUtils.gs1_getRSSwidths(val, v1, 4, v2, 1);

            parity = 0;
            for (i = 0; i < 4; i++)
            {
                // Odd widths go to even indexes 0–6 and even widths to odd indexes 1–7,
                // interleaving the left outer character. Parity is reduced after every step, so it
                // stays below 79.
                s[i * 2] = widths[i];
                parity += leftWeights[i * 2] * widths[i];
                parity %= PARITY_MOD;
            }

            val = (int)(div_result - tbl164[j + 4] * mod_result);
            v1 = tbl164[j + 2];
            v2 = tbl164[j + 3];
            widths = RSSUtils.gs1_getRSSwidths(val, v1, 4, v2, 0);

            for (i = 0; i < 4; i++)
            {
                s[1 + i * 2] = widths[i];
                parity += leftWeights[i * 2 + 1] * widths[i];
                parity %= PARITY_MOD;
            }

            // Inner value of the left half: the part of val1 left after the outer value times
            // SEMI_MUL.
            div_result = val1 - div_result2 * SEMI_MUL;

            j = 0;
            for (; div_result >= tbl154[
                j + 5]; div_result -= tbl154[j + 5], j += 6)
                ;

            v1 = tbl154[j];
            v2 = tbl154[j + 1];
            val = (int)(div_result / tbl154[j + 4]);
            mod_result = val;
            widths = RSSUtils.gs1_getRSSwidths(val, v1, 4, v2, 1);

            for (i = 0; i < 4; i++)
            {
                // The left inner character is written right to left, from index 19 down to 13, and
                // its weight indexes are shifted by 8.
                s[19 - i * 2] = widths[i];
                parity += leftWeights[i * 2 + 1 + 8] * widths[i];
                parity %= PARITY_MOD;
            }

            val = (int)(div_result - tbl154[j + 4] * mod_result);
            v1 = tbl154[j + 2];
            v2 = tbl154[j + 3];
            widths = RSSUtils.gs1_getRSSwidths(val, v1, 4, v2, 0);

            for (i = 0; i < 4; i++)
            {
                s[20 - i * 2] = widths[i];
                parity += leftWeights[i * 2 + 8] * widths[i];
                parity %= PARITY_MOD;
            }

            // Right half value. The same outer/inner split follows but mirrored, so the right
            // outer character ends at index 41 and the right inner character starts at 21.
            val2 = subtext - val1 * LEFT_MUL;

            div_result =
            div_result2 =
                    val2 / SEMI_MUL;

            j = 0;
            for (; div_result >= tbl164[
                j + 5]; div_result -= tbl164[j + 5], j += 6)
                ;

            v1 = tbl164[j];
            v2 = tbl164[j + 1];
            val = (int)(div_result / tbl164[j + 4]);
            mod_result = val;
            widths = RSSUtils.gs1_getRSSwidths(val, v1, 4, v2, 1);

            for (i = 0; i < 4; i++)
            {
                s[41 - i * 2] = widths[i];
                parity += rightWeights[i * 2] * widths[i];
                parity %= PARITY_MOD;
            }

            val = (int)(div_result - tbl164[j + 4] * mod_result);
            v1 = tbl164[j + 2];
            v2 = tbl164[j + 3];
            widths = RSSUtils.gs1_getRSSwidths(val, v1, 4, v2, 0);

            for (i = 0; i < 4; i++)
            {
                s[40 - i * 2] = widths[i];
                parity += rightWeights[i * 2 + 1] * widths[i];
                parity %= PARITY_MOD;
            }

            div_result = val2 - div_result2 * SEMI_MUL;

            j = 0;
            for (; div_result >= tbl154[
                j + 5]; div_result -= tbl154[j + 5], j += 6)
                ;

            v1 = tbl154[j];
            v2 = tbl154[j + 1];
            val = (int)(div_result / tbl154[j + 4]);
            mod_result = val;
            widths = RSSUtils.gs1_getRSSwidths(val, v1, 4, v2, 1);

            for (i = 0; i < 4; i++)
            {
                s[22 + i * 2] = widths[i];
                parity += rightWeights[i * 2 + 1 + 8] * widths[i];
                parity %= PARITY_MOD;
            }

            val = (int)(div_result - tbl154[j + 4] * mod_result);
            v1 = tbl154[j + 2];
            v2 = tbl154[j + 3];
            widths = RSSUtils.gs1_getRSSwidths(val, v1, 4, v2, 0);

            for (i = 0; i < 4; i++)
            {
                s[21 + i * 2] = widths[i];
                parity += rightWeights[i * 2 + 8] * widths[i];
                parity %= PARITY_MOD;
            }

            // Both increments skip values. Parity 70 becomes 71, which selects rows 7 and 8 below
            // (71 / 9 and 71 % 9).
            if (parity >= 8) { parity++; }
            if (parity >= 72) { parity++; }

            v3 = parity / 9;
            v4 = parity % 9;

            for (i = 0; i < 3; i++)
            {
                s[8 + i] = leftParity[v3 * 3 + i];
            }

            for (i = 0; i < 3; i++)
            {
                // The right group is written in reverse, into indexes 33, 32 and 31.
                s[33 - i] = leftParity[v4 * 3 + i];
            }

            return s;
        }

        /// <summary>
        /// Produces modules: one leading true, then each width as that many copies of the current
        /// colour, starting with false and alternating, and finally false and true. Widths 2 and 1
        /// after the lead give false, false, true.
        /// </summary>
        public override bool[] Encode()
        {
            int[] ws = Encode(Text);
            List<bool> list = new List<bool>();
            list.Add(true);
            var black = false;
            foreach (var w in ws)
            {
                for (int i = 0; i < w; ++i)
                {
                    list.Add(black);
                }
                black = !black;
            }

            list.Add(false);
            list.Add(true);
            return list.ToArray();
        }

        public override bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Text))
            {
                return false;
            }

            // Accepts 13 digits, or 14 digits whose last one matches the standard UPC/EAN checksum
            // of the first 13.
            if (Text.Length < 13 || Text.Length > 14)
            {
                return false;
            }

            foreach (var c in Text)
            {
                if (c < '0' || c > '9') { return false; }
            }

            if (Text.Length == 14)
            {
                if (EAN.GetStandardUPCEANChecksum(Text[..13]) !=
                    int.Parse(Text[13].ToString()))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Combinatorial helpers that convert between a character value and its set of element widths.
    /// </summary>
    public static class RSSUtils
    {
        /// <summary>
        /// Inverse of gs1_getRSSwidths. For each element but the last, it adds up the width sets
        /// that a smaller width at that position would allow. The narrow correction applies here
        /// when noNarrow is true, the opposite polarity of the int flag in gs1_getRSSwidths.
        /// </summary>
        public static int getRSSvalue(int[] widths, int maxWidth, bool noNarrow)
        {

            int elements = widths.Length;
            int n = 0;
            foreach (var i in widths)
            {
                n += i;
            }

            var val = 0;
            var narrowMask = 0;

            for (var bar = 0; bar < elements - 1; bar++)
            {
                int elmWidth = 1;
                narrowMask |= (1 << bar);
                while (elmWidth < widths[bar])
                {
                    int subVal = combins(n - elmWidth - 1, elements - bar - 2);

                    if (noNarrow && narrowMask == 0 &&
                        (n - elmWidth - (elements - bar - 1)) >= (elements - bar - 1))
                    {
                        subVal -= combins(n - elmWidth - (elements - bar), elements - bar - 2);
                    }

                    if ((elements - bar - 1) > 1)
                    {
                        int lessVal = 0;
                        for (var mxwElement = n - elmWidth - (elements - bar - 2);
                             mxwElement > maxWidth; mxwElement--)
                        {
                            lessVal += combins(n - elmWidth - mxwElement - 1, elements - bar - 3);
                        }
                        subVal -= lessVal * (elements - 1 - bar);
                    }
                    else if (n - elmWidth > maxWidth)
                    {
                        subVal--;
                    }

                    val += subVal;
                    elmWidth++;
                    narrowMask &= ~(1 << bar);
                }
                n -= elmWidth;
            }

            return val;
        }

        /// <summary>
        /// Computes n choose r by multiplying n down to the larger denominator and dividing by 1 up
        /// to the smaller denominator as it goes, which keeps the intermediate values small. For
        /// combins(5, 2) the steps are 5, then 20 / 2 = 10.
        /// </summary>
        static int combins(int n, int r)
        {
            int maxDenom;
            int minDenom;

            if ((n - r) > r)
            {
                minDenom = r;
                maxDenom = n - r;
            }
            else
            {
                minDenom = n - r;
                maxDenom = r;
            }

            int val = 1;
            var j = 1;

            for (var i = n; i > maxDenom; i--)
            {
                val *= i;
                if (j <= minDenom)
                {
                    val /= j;
                    j++;
                }
            }

            for (; j <= minDenom; j++)
            {
                val /= j;
            }

            return val;
        }

        /// <summary>
        /// Greedy decoding of val. For each of the first elements-1 positions it tries widths from
        /// 1 upward and subtracts the number of width sets each candidate covers, stopping when val
        /// would go negative. It then keeps that width and restores the last subtraction. The last
        /// width is whatever remains of n, so all the widths always sum to n.
        /// </summary>
        public static List<int> gs1_getRSSwidths(int val, int n, int elements,
                int maxWidth, int noNarrow)
        {
            List<int> widths = new List<int>();

            int narrowMask = 0;
            int bar;
            var elmWidth = 0;

            for (bar = 0; bar < elements - 1; bar++)
            {
                elmWidth = 1;
                narrowMask |= (1 << bar);

                int subVal;
                while (true)
                {

                    subVal = combins(n - elmWidth - 1, elements - bar - 2);

                    // narrowMask is 0 only once the current candidate is wider than 1; with
                    // noNarrow at 0, that case subtracts a further combins term from the count.
                    if (noNarrow == 0 && narrowMask == 0 &&
                        (n - elmWidth - (elements - bar - 1)) >= (elements - bar - 1))
                    {
                        subVal -= combins(n - elmWidth - (elements - bar), elements - bar - 2);
                    }

                    var mxwElement = 0;
                    var lessVal = 0;

                    // Counts the width sets in which a remaining element would be wider than
                    // maxWidth and removes them. With one element left, a single set is removed
                    // when the remaining modules exceed maxWidth.
                    if ((elements - bar - 1) > 1)
                    {
                        for (mxwElement = n - elmWidth - (elements - bar - 2);
                             mxwElement > maxWidth; mxwElement--)
                        {
                            lessVal += combins(n - elmWidth - mxwElement - 1, elements - bar - 3);
                        }
                        subVal -= lessVal * (elements - 1 - bar);
                    }
                    else if (n - elmWidth > maxWidth)
                    {
                        subVal--;
                    }

                    val -= subVal;
                    if (val < 0)
                    {
                        break;
                    }

                    elmWidth++;
                    narrowMask &= ~(1 << bar);
                }

                // Undoes the subtraction that made val negative, so val becomes the offset within
                // the chosen width.
                val += subVal;
                n -= elmWidth;
                widths.Add(elmWidth);
            }

            widths.Add(n);

            return widths;
        }
    }
}
