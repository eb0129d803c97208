/*
 * Encodes a 13-digit number as an RSS-14 width pattern. The static Encode splits the parsed number
 * into a left and a right pair and splits each pair into an outer and an inner value. It turns
 * each value into two groups of four element widths through RSSUtils.gs1_getRSSwidths, with the
 * parameters looked up in tbl164 for outer values and tbl154 for inner ones. The widths fill a
 * 42-entry array while a weighted sum modulo 79 builds up, and that sum picks the two parity
 * triplets. The public Encode expands the widths into modules, and IsValid checks the text so that
 * the substring and parse inside Encode succeed.
 */
namespace Norlenex.BarCodes
{
    #region using directives

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// RSS-14
    /// </summary>
    public class RSS14 : BarCode
    {
        #region Fields

        private const int LEFT_MUL = 4537077; // SYMBOL DATA CHARACTER MULTIPLIER FOR LEFT
        private const int SEMI_MUL = 1597; // SYMBOL DATA CHARACTER MULTIPLIER FOR SEMI
        private const int PARITY_MOD = 79; // PARITY MODULUS

        #region Table 154: RSS-14 inside character values

        /// <summary>
        /// Each row has six columns: first-group module count, first-group widest element,
        /// second-group module count, second-group widest element, a divisor that splits a value
        /// between the two groups, and the size of the value range the row covers.
        /// </summary>
        private static readonly int[] tbl154 = new[]
                                                   {
                                                       10, 7, 5, 2, 4, 336,
                                                       8, 5, 7, 4, 20, 700,
                                                       6, 3, 9, 6, 48, 480,
                                                       4, 1, 11, 8, 81, 81
                                                   };

        #endregion

        #region Table 164: RSS-14 outside character values

        /// <summary>
        /// Same six-column layout as tbl154, used for outer values; for example an outer value of
        /// 200 passes the first row's 161, leaves 39 in the second row, and splits into 39/10 = 3
        /// for the first group and 39 - 30 = 9 for the second.
        /// </summary>
        private static readonly int[] tbl164 = new[]
                                                   {
                                                       12, 8, 4, 1, 1, 161,
                                                       10, 6, 6, 3, 10, 800,
                                                       8, 4, 8, 5, 34, 1054,
                                                       6, 3, 10, 6, 70, 700,
                                                       4, 1, 12, 8, 126, 126
                                                   };

        #endregion

        #region Table 4 - Character parity values

        #region Left

        // Left, 0-26
        private static readonly int[] leftParity = new[]
                                                       {
                                                           3, 8, 2, 3, 5, 5,
                                                           3, 3, 7, 3, 1, 9,
                                                           2, 7, 4, 2, 5, 6,
                                                           2, 3, 8, 1, 5, 7,
                                                           1, 3, 9
                                                       };

        #endregion

        #region Weights

        /// <summary>
        /// Weights for the 16 left-half widths: the outer character uses 0-7 with its first group
        /// on even indexes, and the inner character uses 8-15 with its first group on odd indexes.
        /// </summary>
        private static readonly int[] leftWeights = new[]
                                                        {
                                                            1, 3, 9, 27, 2, 6, 18, 54, 4, 12, 36, 29, 8, 24, 72, 58
                                                        };
        /// <summary>
        /// Same arrangement for the right half; both weight tables feed one running sum, so the
        /// parity covers all 32 data widths.
        /// </summary>
        private static readonly int[] rightWeights = new[]
                                                         {
                                                             16, 48, 65, 37, 32, 17, 51, 74, 64, 34, 23, 69, 49, 68,
                                                             46, 59
                                                         };

        #endregion

        #endregion

        #endregion

        #region Constructors

        public RSS14(String text)
            : base(text)
        {
        }

        #endregion

        #region Method Encode

        /// <summary>
        /// Needs at least 13 characters, all digits, or Substring or long.Parse throws; any 14th
        /// character is ignored here.
        /// </summary>
        private static int[] Encode(String text)
        {
            text = text.Substring(0, 13);

            int value;
            int modules, // number of modules in the element group
                maxWidth, // widest element allowed
                tableIndex,
                chkSum0,
                leftCheck,
                rightCheck;
            long pair, // value of the current pair
                leftPair,
                remainder,
                outer,
                quotient;
            // Thirteen digits reach at most 9999999999999, which fits in a long.
            var expStringConversion = long.Parse(text);
            // Slots 11-12 and 29-30 are fixed widths of 1; the rest is 0-7 left outer, 8-10 left
            // parity, 13-20 left inner, 21-28 right inner, 31-33 right parity, 34-41 right outer.
            var bars = new int[42];
            bars[11] = 1;
            bars[12] = 1;
            bars[29] = 1;
            bars[30] = 1;

            // The left pair is the quotient by LEFT_MUL and the right pair, computed later, is the
            // remainder, so the number equals leftPair*LEFT_MUL + rightPair.
            pair = leftPair = expStringConversion/LEFT_MUL;

            /* LEFT OUTSIDE */
            remainder = outer = pair/SEMI_MUL;
            // Walks the rows, subtracting each row's range size, until the remainder falls inside
            // one; tableIndex then points at that row's first column.
            tableIndex = 0;
            while (remainder >= tbl164[tableIndex + 5])
            {
                remainder -= tbl164[tableIndex + 5];
                tableIndex += 6;
            }

            modules = tbl164[tableIndex];
            maxWidth = tbl164[tableIndex + 1];

            // The quotient by column 4 drives the first width group, and what is left after
            // removing quotient*divisor drives the second.
            quotient = value = (int) (remainder/tbl164[tableIndex + 4]);

            List<int> widths = RSSUtils.gs1_getRSSwidths(value,
                                                                modules, 4, maxWidth, 1);

            chkSum0 = 0;
            for (int i = 0; i < 4; i++)
            {
                // First-group widths go to slots 0, 2, 4, 6, between the second group's 1, 3, 5,
                // 7.
                bars[i*2] = widths[i];
                chkSum0 += leftWeights[i*2]*widths[i];
                chkSum0 %= PARITY_MOD;
            }

            value = (int) (remainder - tbl164[tableIndex + 4]*quotient);
            modules = tbl164[tableIndex + 2];
            maxWidth = tbl164[tableIndex + 3];

            widths = RSSUtils.gs1_getRSSwidths(value,
                                                      modules, 4, maxWidth, 0);

            for (int i = 0; i < 4; i++)
            {
                bars[1 + i*2] = widths[i];
                chkSum0 += leftWeights[i*2 + 1]*widths[i];
                chkSum0 %= PARITY_MOD;
            }

            /* LEFT INSIDE */
            remainder = pair - outer*SEMI_MUL;
            // The inner value is the pair modulo SEMI_MUL and is looked up in tbl154 instead.
            tableIndex = 0;
            while (remainder >= tbl154[tableIndex + 5])
            {
                remainder -= tbl154[tableIndex + 5];
                tableIndex += 6;
            }

            modules = tbl154[tableIndex];
            maxWidth = tbl154[tableIndex + 1];
            quotient = value = (int) (remainder/tbl154[tableIndex + 4]);

            widths = RSSUtils.gs1_getRSSwidths(value,
                                                      modules, 4, maxWidth, 1);

            for (int i = 0; i < 4; i++)
            {
                // Inner widths are written backwards, into 19 down to 13 and then 20 down to 14.
                bars[19 - i*2] = widths[i];
                chkSum0 += leftWeights[i*2 + 1 + 8]*widths[i];
                chkSum0 %= PARITY_MOD;
            }

            value = (int) (remainder - tbl154[tableIndex + 4]*quotient);
            modules = tbl154[tableIndex + 2];
            maxWidth = tbl154[tableIndex + 3];

            widths = RSSUtils.gs1_getRSSwidths(value,
                                                      modules, 4, maxWidth, 0);

            for (int i = 0; i < 4; i++)
            {
                bars[20 - i*2] = widths[i];
                chkSum0 += leftWeights[i*2 + 8]*widths[i];
                chkSum0 %= PARITY_MOD;
            }

            /* RIGHT */
            pair = expStringConversion - leftPair*LEFT_MUL;

            /* RIGHT OUTSIDE */
            remainder = outer = pair/SEMI_MUL;
            // The right pair goes through the same outer/inner split as the left.
            tableIndex = 0;
            while (remainder >= tbl164[tableIndex + 5])
            {
                remainder -= tbl164[tableIndex + 5];
                tableIndex += 6;
            }

            modules = tbl164[tableIndex];
            maxWidth = tbl164[tableIndex + 1];
            quotient = value = (int) (remainder/tbl164[tableIndex + 4]);

            widths = RSSUtils.gs1_getRSSwidths(value,
                                                      modules, 4, maxWidth, 1);

            for (int i = 0; i < 4; i++)
            {
                // Right outer widths also run backwards, filling 41 down to 34.
                bars[41 - i*2] = widths[i];
                chkSum0 += rightWeights[i*2]*widths[i];
                chkSum0 %= PARITY_MOD;
            }

            value = (int) (remainder - tbl164[tableIndex + 4]*quotient);
            modules = tbl164[tableIndex + 2];
            maxWidth = tbl164[tableIndex + 3];

            widths = RSSUtils.gs1_getRSSwidths(value,
                                                      modules, 4, maxWidth, 0);

            for (int i = 0; i < 4; i++)
            {
                bars[40 - i*2] = widths[i];
                chkSum0 += rightWeights[i*2 + 1]*widths[i];
                chkSum0 %= PARITY_MOD;
            }

            /* RIGHT INSIDE */
            remainder = pair - outer*SEMI_MUL;
            tableIndex = 0;
            while (remainder >= tbl154[tableIndex + 5])
            {
                remainder -= tbl154[tableIndex + 5];
                tableIndex += 6;
            }

            modules = tbl154[tableIndex];
            maxWidth = tbl154[tableIndex + 1];
            quotient = value = (int) (remainder/tbl154[tableIndex + 4]);

            widths = RSSUtils.gs1_getRSSwidths(value,
                                                      modules, 4, maxWidth, 1);

            for (int i = 0; i < 4; i++)
            {
                // Right inner widths run forward from 21 to 28.
                bars[22 + i*2] = widths[i];
                chkSum0 += rightWeights[i*2 + 1 + 8]*widths[i];
                chkSum0 %= PARITY_MOD;
            }

            value = (int) (remainder - tbl154[tableIndex + 4]*quotient);
            modules = tbl154[tableIndex + 2];
            maxWidth = tbl154[tableIndex + 3];

            widths = RSSUtils.gs1_getRSSwidths(value,
                                                      modules, 4, maxWidth, 0);

            for (int i = 0; i < 4; i++)
            {
                bars[21 + i*2] = widths[i];
                chkSum0 += rightWeights[i*2 + 8]*widths[i];
                chkSum0 %= PARITY_MOD;
            }

            // Shifts the sum past 8 and 72 so that neither value occurs: 7 stays 7, 8 becomes 9,
            // 71 becomes 73 and the largest sum 78 becomes 80. This keeps both checks in 0-8; for
            // example 73 gives leftCheck 8 and rightCheck 1.
            if ((chkSum0 >= 8))
                chkSum0++;
            if ((chkSum0 >= 72))
                chkSum0++;

            /* Save checkdigit */
            leftCheck = chkSum0/9;
            rightCheck = chkSum0%9;

            // Each check value picks a row of three from the 27-entry leftParity; the left triplet
            // fills 8-10 and the right one fills 33 down to 31.
            for (int i = 0; i < 3; i++)
                bars[8 + i] = leftParity[leftCheck*3 + i];
            for (int i = 0; i < 3; i++)
                bars[33 - i] = leftParity[rightCheck*3 + i];

            return bars;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes one leading true, then each width as a run of equal modules alternating false and
        /// true starting with false, then false and true; the length is 3 plus the sum of the
        /// widths.
        /// </summary>
        public override bool[] Encode()
        {
            int[] bars = Encode(Text);

            var bArray = new List<bool>();
            bArray.Add(true);

            bool current = false;

            foreach (int bar in bars)
            {
                for (int j = 0; j < bar; j++)
                    bArray.Add(current);
                current = !current;
            }

            bArray.Add(false);
            bArray.Add(true);

            return bArray.ToArray();
        }

        public override bool IsValid()
        {
            if (String.IsNullOrWhiteSpace(Text))
                return false;
            if (Text.Length < 13 || Text.Length > 14)
                return false;
            // Only ASCII 0-9 pass, which long.Parse in Encode relies on.
            foreach (char x in Text)
            {
                if (x < '0' || x > '9')
                    return false;
            }

            if (Text.Length == 14)
            {
                // GET check sum to match with the 14 digit
                int? lastDigit = EAN.GetStandardUPCEANChecksum(Text.Substring(0, 13));
                // A null checksum compares unequal to any digit, so it fails validation.
                if (lastDigit != int.Parse(Text[13].ToString()))
                    return false;
            }
            return true;
        }

        #endregion

    }
}
