/*
 * Holds the shared tables and helpers that turn each digit into a 7-element bool pattern for the
 * EAN and UPC encoders. The left odd pattern comes from _baseCodes, and the left even and right
 * patterns are derived from it by reversing and/or inverting, so every digit set rests on one
 * table. GetStandardUPCEANChecksum computes the weighted modulo-10 check digit used by the derived
 * encoders. GetOddOrEvenFlag turns a leading digit into a per-digit choice of set.
 */
using System;

namespace Norlenex.BarCodes.Encoders
{
    public abstract class EANEncoder : EncoderBase
    {
        /// <summary>
        /// Indexed by digit 0 to 9. Each row is the middle five elements of that digit's left odd
        /// pattern.
        /// </summary>
        protected static readonly bool[][] _baseCodes = new bool[][]
        {
            new[] { false, false, true, true, false },
            new[] { false, true, true, false, false },
            new[] { false, true, false, false, true },
            new[] { true, true, true, true, false },
            new[] { true, false, false, false, true },
            new[] { true, true, false, false, false },
            new[] { true, false, true, true, true },
            new[] { true, true, true, false, true },
            new[] { true, true, false, true, true },
            new[] { false, false, true, false, true }
        };

        /// <summary>
        /// Indexed by the leading digit. Each row gives the set choice for left digits two to six,
        /// where true means odd.
        /// </summary>
        protected static readonly bool[][] _oddOrEvenFlags = new bool[][]
        {
            new[] { true, true, true, true, true },
            new[] { true, false, true, false, false },
            new[] { true, false, false, true, false },
            new[] { true, false, false, false, true },
            new[] { false, true, true, false, false },
            new[] { false, false, true, true, false },
            new[] { false, false, false, true, true },
            new[] { false, true, false, true, false },
            new[] { false, true, false, false, true },
            new[] { false, false, true, false, true },
        };

        protected static readonly bool[] _startPattern = new[] { true, false, true };
        protected static readonly bool[] _endPattern = new[] { true, false, true };
        protected static readonly bool[] _middlePattern = new[] { false, true, false, true, false };

        /// <summary>
        /// Derived classes return the check digit for their current Text.
        /// </summary>
        public abstract int GetCheckSum();

        /// <summary>
        /// Wraps the five table elements between a leading false and a trailing true. For 0 this
        /// gives false, false, false, true, true, false, true. number must be 0 to 9, otherwise the
        /// array index throws.
        /// </summary>
        protected static bool[] GetLeftOddEncoding(int number)
        {
            var result = new bool[7];
            result[0] = false;
            result[6] = true;
            var baseCode = _baseCodes[number];
            baseCode.CopyTo(result, 1);
            return result;
        }

        /// <summary>
        /// Reverses and inverts the odd pattern; for 0 this gives false, true, false, false, true,
        /// true, true.
        /// </summary>
        protected static bool[] GetLeftEvenEncoding(int number)
        {
            var origin = GetLeftOddEncoding(number);
            var count = origin.Length;
            var result = new bool[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = !origin[count - i - 1];
            }
            return result;
        }

        /// <summary>
        /// Inverts the odd pattern element by element; for 0 this gives true, true, true, false,
        /// false, true, false.
        /// </summary>
        protected static bool[] GetRightEncoding(int number)
        {
            var origin = GetLeftOddEncoding(number);
            var count = origin.Length;
            var result = new bool[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = !origin[i];
            }
            return result;
        }

        /// <summary>
        /// Digits in odd positions counted from the right are weighted 3 and the rest 1, and the
        /// result makes the weighted total plus itself a multiple of 10. For "123456789012": 3×22 +
        /// 26 = 92, then (1000 − 92) % 10 = 8. Throws ArgumentException on any non-digit.
        /// </summary>
        public static int? GetStandardUPCEANChecksum(string s)
        {
            int length = s.Length;
            int sum = 0;
            for (int i = length - 1; i >= 0; i -= 2)
            {
                var digit = s[i] - 48;
                if (digit < 0 || digit > 9)
                {
                    throw new ArgumentException("Contents should only contain digits, but got '" + s[i] + "'");
                }
                sum += digit;
            }
            sum *= 3;
            for (int i = length - 2; i >= 0; i -= 2)
            {
                var digit2 = s[i] - 48;
                if (digit2 < 0 || digit2 > 9)
                {
                    throw new ArgumentException("Contents should only contain digits, but got '" + s[i] + "'");
                }
                sum += digit2;
            }
            return (1000 - sum) % 10;
        }

        /// <summary>
        /// result[0] is always true, for the first left digit. The other five flags come from the
        /// row chosen by numberString[0].
        /// </summary>
        protected static bool[] GetOddOrEvenFlag(string numberString)
        {
            var num = int.Parse(numberString[0].ToString());
            var result = new bool[6];
            result[0] = true;
            var baseCode = _oddOrEvenFlags[num];
            baseCode.CopyTo(result, 1);
            return result;
        }
    }
}
