/*
 * Holds the tables and helpers shared by the EAN family. Each digit maps to a 7-module pattern
 * built from _baseCodes, which is then kept as is (left odd), reversed and inverted (left even),
 * or inverted (right). Subclasses pick the variant for each position and frame the digits with
 * _startPattern, _middlePattern and _endPattern. They compute their check digit through
 * GetStandardUPCEANChecksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.BarCodes
{
    public abstract class EAN : BarCode
    {
        #region 
        /// <summary>
        /// These are only the five inner modules. GetLeftOddEncoding adds a white module before
        /// them and a black module after them.
        /// </summary>
        protected static readonly bool[][] _baseCodes = new bool[][]{
            new bool[]{ false , false , true  , true  , false },
            new bool[]{ false , true  , true  , false , false },
            new bool[]{ false , true  , false , false , true  },
            new bool[]{ true  , true  , true  , true  , false },
            new bool[]{ true  , false , false , false , true  },
            new bool[]{ true  , true  , false , false , false },
            new bool[]{ true  , false , true  , true  , true  },
            new bool[]{ true  , true  , true  , false , true  },
            new bool[]{ true  , true  , false , true  , true  },
            new bool[]{ false , false , true  , false , true  }
        };

        /// <summary>
        /// The row is the leading EAN-13 digit. The flags give odd (true) or even for the third to
        /// seventh digits, because GetOddOrEvenFlag puts a fixed true in front for the second
        /// digit.
        /// </summary>
        protected static readonly bool[][] _oddOrEvenFlags = new bool[][]{
            new bool[]{ true,true,true,true,true },
            new bool[]{ true,false,true,false,false },
            new bool[]{ true,false,false,true,false },
            new bool[]{ true,false,false,false,true },
            new bool[]{ false,true,true,false,false },
            new bool[]{ false,false,true,true,false },
            new bool[]{ false,false,false,true,true },
            new bool[]{ false,true,false,true,false },
            new bool[]{ false,true,false,false,true },
            new bool[]{ false,false,true,false,true }
        };

        protected static readonly bool[] _startPattern = new bool[] { true, false, true };
        protected static readonly bool[] _endPattern = new bool[] { true, false, true };
        protected static readonly bool[] _middlePattern = new bool[] { false, true, false, true, false };

        #endregion 

        public abstract int GetCheckSum();

        public EAN(string text)
            : base(text)
        { }

        /// <summary>
        /// from base codes
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        protected static bool[] GetLeftOddEncoding(int number)
        {
            // For digit 0, the base 00110 becomes 0001101.
            bool[] result = new bool[7];
            result[0] = false;
            result[6] = true;
            bool[] bc = _baseCodes[number];
            bc.CopyTo(result, 1);
            return result;
        }

        protected static bool[] GetLeftEvenEncoding(int number)
        {
            bool[] result = GetLeftOddEncoding(number);
            int length = result.Length;
            bool[] compute = new bool[length];
            for (int i = 0; i < length; i++)
            {
                // Reverses and inverts the pattern, so 0001101 for digit 0 becomes 0100111.
                compute[i] = !result[length - i - 1];
            }
            return compute;
        }

        protected static bool[] GetRightEncoding(int number)
        {
            bool[] result = GetLeftOddEncoding(number);
            int length = result.Length;
            bool[] compute = new bool[length];
            for (int i = 0; i < length; i++)
            {
                // Inverts without reordering, so digit 0 gives 1110010.
                compute[i] = !result[i];
            }
            return compute;
        }

        public static int? GetStandardUPCEANChecksum(string s)
        {
            int length = s.Length;
            int sum = 0;
            // Starts at the rightmost digit and weights every second digit by 3 and the rest by 1.
            // For 123456789012: (2+0+8+6+4+2)×3 = 66, plus 1+9+7+5+3+1 = 26, gives 92, and (1000 −
            // 92) % 10 = 8. An empty string gives 0.
            for (int i = length - 1; i >= 0; i -= 2)
            {
                int digit = s[i] - '0';
                if (digit < 0 || digit > 9)
                {
                    throw new ArgumentException("Contents should only contain digits, but got '" + s[i] + "'");
                }
                sum += digit;
            }
            sum *= 3;
            for (int i = length - 2; i >= 0; i -= 2)
            {
                int digit = s[i] - '0';
                if (digit < 0 || digit > 9)
                {
                    throw new ArgumentException("Contents should only contain digits, but got '" + s[i] + "'");
                }
                sum += digit;
            }
            // This always yields a value, so the nullable result is never null and callers read
            // .Value directly.
            return (1000 - sum) % 10;
        }

        /// <summary>
        /// LeftOdd RightEven
        /// </summary>
        /// <param name="numberString"></param>
        /// <returns></returns>
        protected static bool[] GetOddOrEvenFlag(string numberString)
        {
            // int.Parse throws FormatException if the first character is not a digit. The result
            // holds six flags, one per left-half digit.
            int first = int.Parse(numberString[0].ToString());
            bool[] result = new bool[6];
            result[0] = true;
            bool[] b = _oddOrEvenFlags[first];
            b.CopyTo(result, 1);

            return result;
        }
    }
}
