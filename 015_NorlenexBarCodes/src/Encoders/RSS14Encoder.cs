/*
 * Encodes a 13- or 14-digit number as an RSS-14 bar pattern. The private static Encode splits the
 * number into four parts and turns each into two groups of four widths through
 * RSSUtils.gs1_getRSSwidths. It places these in 42 widths together with fixed entries and two
 * triples chosen by a weighted sum modulo PARITY_MOD. The public Encode then expands the widths
 * into alternating runs of bools. IsValid accepts 13 digits, or 14 digits whose last matches the
 * standard check digit of the first 13.
 */
using System.Collections.Generic;

namespace Norlenex.BarCodes.Encoders
{
    public class RSS14Encoder : EncoderBase
    {
        private const int LEFT_MUL = 4537077;

        private const int SEMI_MUL = 1597;

        private const int PARITY_MOD = 79;

        /// <summary>
        /// Read in groups of six. Entries 0 to 3 are the element counts and maximum widths passed
        /// to the width routine, entry 4 is the divisor that splits a value into two sub-values,
        /// and entry 5 is the size of that group's range.
        /// </summary>
        private static readonly int[] tbl154 = new int[24] 
		{
			10,
			7,
			5,
			2,
			4,
			336,
			8,
			5,
			7,
			4,
			20,
			700,
			6,
			3,
			9,
			6,
			48,
			480,
			4,
			1,
			11,
			8,
			81,
			81
		};

        /// <summary>
        /// Same layout as tbl154, with five groups. Used for the quotient obtained by dividing by
        /// SEMI_MUL.
        /// </summary>
        private static readonly int[] tbl164 = new int[30] 
		{
			12, 8, 4, 1, 1, 161,
			10, 6, 6, 3, 10, 800,
			8, 4, 8, 5, 34, 1054,
			6, 3, 10, 6, 70, 700,
			4, 1, 12, 8, 126, 126
		};

        /// <summary>
        /// Nine triples of widths; the final parity value picks one triple for each side.
        /// </summary>
        private static readonly int[] leftParity = new int[27] 
		{
			3, 8, 2, 3, 5, 5, 3, 3, 7, 3, 1, 9, 2, 7, 4, 2, 5, 6, 2, 3, 8, 1, 5, 7, 1, 3, 9
		};

        /// <summary>
        /// Weights for the left half's widths, indexed in the order they are accumulated below.
        /// </summary>
        private static readonly int[] leftWeights = new int[16]
		{
			1, 3, 9, 27, 2, 6, 18, 54, 4, 12, 36, 29, 8, 24, 72, 58
		};

        /// <summary>
        /// Weights for the right half's widths, used in the same pattern as leftWeights.
        /// </summary>
        private static readonly int[] rightWeights = new int[16]
		{
			16, 48, 65, 37, 32, 17, 51, 74, 64, 34, 23, 69, 49, 68, 46, 59
		};

        private static int[] Encode(string text)
        {
            // Only the first 13 characters count, so a 14th check digit is ignored. Shorter text
            // makes Substring throw.
            text = text.Substring(0, 13);
            var value = long.Parse(text);
            var array = new int[42];
            // These four positions are never overwritten below, so they keep width 1.
            array[11] = 1;
            array[12] = 1;
            array[29] = 1;
            array[30] = 1;
            // The left half is value / LEFT_MUL and the right half is the remainder. Each half is
            // split by SEMI_MUL into a quotient handled with tbl164 and a remainder handled with
            // tbl154.
            var leftReg = value / LEFT_MUL;
            var reg = leftReg;
            var semi = reg / SEMI_MUL;
            var rest = semi;
            var i = 0;
            // Subtracts each group's range size until rest falls inside a group, leaving i at that
            // group's start and rest as the offset within it. For example, in tbl164 a rest of 200
            // becomes 200 − 161 = 39 with i = 6, since 39 < 800.
            while (rest >= tbl164[i + 5])
            {
                rest -= tbl164[i + 5];
                i += 6;
            }
            var elements = tbl164[i];
            var maxWidth = tbl164[i + 1];
            // Splits the offset by the group's divisor: the quotient gives one set of four widths
            // and the remainder gives the other.
            var subValue = (int)(rest / tbl164[i + 4]);
            long quotient = subValue;
            var list = RSSUtils.gs1_getRSSwidths(subValue, elements, 4, maxWidth, 1);
            var parity = 0;
            for (var j = 0; j < 4; j++)
            {
                // These widths go to even indices 0, 2, 4, 6, and the next group goes to 1, 3, 5,
                // 7, so the two interleave.
                array[j * 2] = list[j];
                parity += leftWeights[j * 2] * list[j];
                // Reduced after every term, so parity stays below PARITY_MOD.
                parity %= PARITY_MOD;
            }
            subValue = (int)(rest - tbl164[i + 4] * quotient);
            elements = tbl164[i + 2];
            maxWidth = tbl164[i + 3];
            list = RSSUtils.gs1_getRSSwidths(subValue, elements, 4, maxWidth, 0);
            for (var j = 0; j < 4; j++)
            {
                array[1 + j * 2] = list[j];
                parity += leftWeights[j * 2 + 1] * list[j];
                parity %= PARITY_MOD;
            }
            rest = reg - semi * SEMI_MUL;
            i = 0;
            while (rest >= tbl154[i + 5])
            {
                rest -= tbl154[i + 5];
                i += 6;
            }
            elements = tbl154[i];
            maxWidth = tbl154[i + 1];
            subValue = (int)(rest / tbl154[i + 4]);
            quotient = subValue;
            list = RSSUtils.gs1_getRSSwidths(subValue, elements, 4, maxWidth, 1);
            for (var j = 0; j < 4; j++)
            {
                // This part is written right to left, at 19 down to 13 and then 20 down to 14.
                array[19 - j * 2] = list[j];
                parity += leftWeights[j * 2 + 1 + 8] * list[j];
                parity %= PARITY_MOD;
            }
            subValue = (int)(rest - tbl154[i + 4] * quotient);
            elements = tbl154[i + 2];
            maxWidth = tbl154[i + 3];
            list = RSSUtils.gs1_getRSSwidths(subValue, elements, 4, maxWidth, 0);
            for (var j = 0; j < 4; j++)
            {
                array[20 - j * 2] = list[j];
                parity += leftWeights[j * 2 + 8] * list[j];
                parity %= PARITY_MOD;
            }
            // Remainder of value by LEFT_MUL, which is the input for the right half.
            reg = (long)(value - leftReg * 4537077d);
            semi = reg / SEMI_MUL;
            rest = semi;
            i = 0;
            while (rest >= tbl164[i + 5])
            {
                rest -= tbl164[i + 5];
                i += 6;
            }
            elements = tbl164[i];
            maxWidth = tbl164[i + 1];
            subValue = (int)(rest / tbl164[i + 4]);
            quotient = subValue;
            list = RSSUtils.gs1_getRSSwidths(subValue, elements, 4, maxWidth, 1);
            for (var j = 0; j < 4; j++)
            {
                // The right half mirrors the left. These widths run backwards from 41 and the next
                // group from 40, while the remainder part runs forwards from 22 and 21.
                array[41 - j * 2] = list[j];
                parity += rightWeights[j * 2] * list[j];
                parity %= PARITY_MOD;
            }
            subValue = (int)(rest - tbl164[i + 4] * quotient);
            elements = tbl164[i + 2];
            maxWidth = tbl164[i + 3];
            list = RSSUtils.gs1_getRSSwidths(subValue, elements, 4, maxWidth, 0);
            for (var j = 0; j < 4; j++)
            {
                array[40 - j * 2] = list[j];
                parity += rightWeights[j * 2 + 1] * list[j];
                parity %= PARITY_MOD;
            }
            rest = reg - semi * SEMI_MUL;
            i = 0;
            while (rest >= tbl154[i + 5])
            {
                rest -= tbl154[i + 5];
                i += 6;
            }
            elements = tbl154[i];
            maxWidth = tbl154[i + 1];
            subValue = (int)(rest / tbl154[i + 4]);
            quotient = subValue;
            list = RSSUtils.gs1_getRSSwidths(subValue, elements, 4, maxWidth, 1);
            for (var j = 0; j < 4; j++)
            {
                array[22 + j * 2] = list[j];
                parity += rightWeights[j * 2 + 1 + 8] * list[j];
                parity %= PARITY_MOD;
            }
            subValue = (int)(rest - tbl154[i + 4] * quotient);
            elements = tbl154[i + 2];
            maxWidth = tbl154[i + 3];
            list = RSSUtils.gs1_getRSSwidths(subValue, elements, 4, maxWidth, 0);
            for (var j = 0; j < 4; j++)
            {
                array[21 + j * 2] = list[j];
                parity += rightWeights[j * 2 + 8] * list[j];
                parity %= PARITY_MOD;
            }
            // Skips two values, so the adjusted parity ranges over 0 to 80 but never equals 8 or
            // 72. For example, 70 becomes 71, giving leftIndex 7 and rightIndex 8, while 71
            // becomes 72 and then 73, giving 8 and 1. The maximum, 78, becomes 80, which keeps
            // both indices at most 8 for the 27-entry table.
            if (parity >= 8)
            {
                parity++;
            }
            if (parity >= 72)
            {
                parity++;
            }
            var leftIndex = parity / 9;
            var rightIndex = parity % 9;
            for (var j = 0; j < 3; j++)
            {
                // The left triple is stored forwards at 8 to 10; the right triple is stored
                // backwards at 33, 32, 31.
                array[8 + j] = leftParity[leftIndex * 3 + j];
            }
            for (var j = 0; j < 3; j++)
            {
                array[33 - j] = leftParity[rightIndex * 3 + j];
            }
            return array;
        }

        /// <summary>
        /// Starts with one true, then turns each width into a run of that length, alternating false
        /// and true with the first run false, and ends with false, true. For example, widths 2 and
        /// 3 give true, false, false, true, true, true, false, true.
        /// </summary>
        public override bool[] Encode()
        {
            var array = Encode(Text);
            var list = new List<bool>();
            list.Add(true);
            var flag = false;
            foreach (var num in array)
            {
                for (var j = 0; j < num; j++)
                {
                    list.Add(flag);
                }
                flag = !flag;
            }
            list.Add(false);
            list.Add(true);
            return list.ToArray();
        }

        /// <summary>
        /// Requires only digits, 13 or 14 of them. A 14th must equal the check digit of the first
        /// 13, and Encode later drops it.
        /// </summary>
        public override bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Text)) return false;
            if (Text.Length < 13 || Text.Length > 14) return false;
            foreach (var c in Text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            if (Text.Length == 14 && EANEncoder.GetStandardUPCEANChecksum(Text.Substring(0, 13)) != int.Parse(Text[13].ToString()))
            {
                return false;
            }
            return true;
        }
    }
}
