/*
 * Encodes a 7- or 8-digit number whose first digit is 0 or 1. The check digit comes from expanding
 * the first seven characters with convertUPCEtoUPCA and applying the standard checksum. It is not
 * drawn; together with the first digit it picks the odd or even set for each of the six middle
 * digits. Those digits sit between the shared start pattern and a six-element end pattern.
 */
using System.Linq;
using System.Text;

namespace Norlenex.BarCodes.Encoders
{
    public class UPCEEncoder : EANEncoder
    {
        /// <summary>
        /// Indexed by check digit. Here true selects the even set, the reverse of the EAN-13 flags.
        /// </summary>
        protected static readonly bool[][] _s0_OddOrEvenFlags = new bool[][]
        {
            new[] { true, true, true, false, false, false },
            new[] { true, true, false, true, false, false },
            new[] { true, true, false, false, true, false },
            new[] { true, true, false, false, false, true },
            new[] { true, false, true, true, false, false },
            new[] { true, false, false, true, true, false },
            new[] { true, false, false, false, true, true },
            new[] { true, false, true, false, true, false },
            new[] { true, false, true, false, false, true },
            new[] { true, false, false, true, false, true },
        };

        /// <summary>
        /// The full symbol is 3 + 6×7 + 6 = 51 elements.
        /// </summary>
        protected static readonly bool[] _UPCEEndPattern = new[] { false, true, false, true, false, true };

        public override bool[] Encode()
        {
            var code = Text;
            // Computed from Text's first seven characters, so Text needs at least seven. This
            // computed value, not any eighth character, picks the row below.
            var checkSum = GetCheckSum();
            if (code.Length == 7)
            {
                code += checkSum.ToString();
            }
            var n = Text.First() - 48;
            var buf = new System.Collections.Generic.List<bool>();
            buf.AddRange(_startPattern);
            var dict = _s0_OddOrEvenFlags[checkSum];
            // A leading 1 inverts every flag. For example, check digit 0 with a leading 0 gives
            // even, even, even, odd, odd, odd, and with a leading 1 gives the reverse.
            var flag = n == 1;
            // Only code[1..6] are drawn; the first digit and the check digit appear only through
            // the choice of sets.
            for (var i = 1; i <= 6; ++i)
            {
                int num = int.Parse(code.Substring(i, 1));
                bool flag2 = dict[i - 1];
                if (flag)
                {
                    flag2 = !flag2;
                }
                if (flag2)
                {
                    buf.AddRange(GetLeftEvenEncoding(num));
                }
                else
                {
                    buf.AddRange(GetLeftOddEncoding(num));
                }
            }
            buf.AddRange(_UPCEEndPattern);
            return buf.ToArray();
        }
        /// <summary>
        /// Requires seven or eight digits starting with 0 or 1. An eighth digit must match the
        /// checksum of the expanded first seven.
        /// </summary>
        public override bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Text)) return false;
            if (Text.Length != 7 && Text.Length != 8) return false;
            foreach (var c in Text)
            {
                if (c < '0') return false;
                if (c > '9') return false;
            }
            var n = Text.First();
            if (n != '0' && n != '1') return false;
            if (Text.Length == 8)
            {
                var num2 = Text.Last() - '0';
                var num3 = GetStandardUPCEANChecksum(convertUPCEtoUPCA(Text.Substring(0, 7)));
                if (!num3.HasValue || num3.Value != num2)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetCheckSum()
        {
            return GetStandardUPCEANChecksum(convertUPCEtoUPCA(Text.Substring(0, 7))).Value;
        }

        /// <summary>
        /// Expands according to the sixth body digit. For 0 to 2, it inserts that digit after the
        /// first two, then four zeros, then the next three. For 3 and 4, it inserts five zeros
        /// after three or four digits. For 5 to 9, it puts four zeros before that digit. For
        /// example, "0123456" becomes "01234500006", whose check digit is 5. Seven characters give
        /// eleven, and eight give twelve with upce[7] appended.
        /// </summary>
        public static string convertUPCEtoUPCA(string upce)
        {
            var base1 = upce.Substring(1, 6);
            var result = new StringBuilder(12);
            result.Append(upce[0]);
            var lastChar = base1[5];
            switch (lastChar)
            {
                case '0':
                case '1':
                case '2':
                    result.Append(base1, 0, 2);
                    result.Append(lastChar);
                    result.Append("0000");
                    result.Append(base1, 2, 3);
                    break;
                case '3':
                    result.Append(base1, 0, 3);
                    result.Append("00000");
                    result.Append(base1, 3, 2);
                    break;
                case '4':
                    result.Append(base1, 0, 4);
                    result.Append("00000");
                    result.Append(base1[4]);
                    break;
                default:
                    result.Append(base1, 0, 5);
                    result.Append("0000");
                    result.Append(lastChar);
                    break;
            }
            if (upce.Length >= 8)
            {
                result.Append(upce[7]);
            }
            return result.ToString();
        }
        public override double GetLength()
        {
            return 65;
        }
    }
}
