/*
 * Encodes and validates UPC-E numbers of 7 digits, or 8 when a check digit is included. The check
 * digit is the UPC/EAN checksum of the number expanded to UPC-A by convertUPCEtoUPCA. Encode uses
 * that digit to choose the odd/even pattern for the six data digits, placed between the inherited
 * start pattern and the UPC-E end pattern.
 */
using System.Linq;
using System.Text;

namespace Norlenex.Document.Views.Elements.Codes
{
    public class UPCE : EAN
    {

        #region Statics
        //结束体表符;
        protected static readonly bool[] _UPCEEndPattern =
            new[] { false, true, false, true, false, true };

        //获取数字奇偶标志算法
        protected static readonly bool[][] _s0_OddOrEvenFlags =
            new[] {
                new[]{true, true, true, false, false, false },
                new[]{true, true, false, true, false, false },
                new[]{true, true, false, false, true, false },
                new[]{true, true, false, false, false, true },
                new[]{true, false, true, true, false, false },
                new[]{true, false, false, true, true, false },
                new[]{true, false, false, false, true, true },
                new[]{true, false, true, false, true, false },
                new[]{true, false, true, false, false, true },
                new[]{true, false, false, true, false, true }
            };

        #endregion

        public UPCE(string text)
            : base(text)
        {
        }

        public override bool[] Encode()
        {
            var text = Text;
            // The check digit is always recomputed from the first seven characters. For 7-digit
            // input it is appended, so indexes 1–6 are read the same way for either length.
            var cs = GetCheckSum();
            if (text.Length == 7)
            {
                text += cs.ToString();
            }

            var fn = Text.First() - '0';
            var list = new System.Collections.Generic.List<bool>();
            list.AddRange(_startPattern);

            // The row is chosen by the check digit, and a leading 1 inverts every flag; a true
            // flag selects the even encoding. With check digit 0 and a leading 0, the first three
            // digits use the even encoding and the last three the odd one.
            bool[] oddOrEvenFlags = _s0_OddOrEvenFlags[cs];
            bool shouldFlag = fn == 1;

            for (var i = 1; i <= 6; i++)
            {
                int num = int.Parse(text.Substring(i, 1));
                bool flag = oddOrEvenFlags[i - 1];
                if (shouldFlag)
                {
                    flag = !flag;
                }

                if (flag)
                {
                    list.AddRange(GetLeftEvenEncoding(num));
                }
                else
                {
                    list.AddRange(GetLeftOddEncoding(num));
                }
            }
            list.AddRange(_UPCEEndPattern);
            return list.ToArray();
        }

        public override bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Text))
            {
                return false;
            }

            if (Text.Length != 7 && Text.Length != 8)
            {
                return false;
            }

            foreach (var c in Text)
            {
                if (c < '0')
                {
                    return false;
                }
                if (c > '9')
                {
                    return false;
                }
            }

            char fn = Text.First();
            // Only the number systems 0 and 1 are accepted, matching the two flag polarities used
            // by Encode.
            if (fn != '0' && fn != '1')
            {
                return false;
            }

            if (Text.Length == 8)
            {
                int checkDigit = Text.Last() - '0';

                // The 8th digit must equal the checksum of the UPC-A expansion of the first seven.
                int? checkSum = EAN.GetStandardUPCEANChecksum(convertUPCEtoUPCA(Text[..7]));

                if (checkSum == null || checkSum != checkDigit)
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetCheckSum()
        {
            // Needs at least seven characters, and a null checksum makes the nullable cast throw.
            return (int)EAN.GetStandardUPCEANChecksum(convertUPCEtoUPCA(Text[..7]))!;
        }

        /// <summary>
        /// 将UPC‑E 编码转换为 UPC-A 编码
        /// </summary>
        /// <param name="upce">UPC-E 编码</param>
        /// <returns>UPC-A 编码</returns>
        public static string convertUPCEtoUPCA(string upce)
        {
            // Expands according to the last of the six middle digits. For 0–2 it keeps two digits,
            // inserts that digit and four zeros, then adds the next three. For 3 and 4 it pads
            // with five zeros after three or four digits. For 5–9 it inserts four zeros before
            // that digit. For example, 0123450 has middle 123450, which ends in 0 and gives
            // 01200000345.
            string middle = upce.Substring(1, 6);
            StringBuilder upca = new StringBuilder(12);

            upca.Append(upce[0]);

            char last = middle[5];

            switch (last)
            {
                default:
                    upca.Append(middle, 0, 5);
                    upca.Append("0000");
                    upca.Append(last);
                    break;

                case '0':
                case '1':
                case '2':
                    upca.Append(middle, 0, 2);
                    upca.Append(last);
                    upca.Append("0000");
                    upca.Append(middle, 2, 3);
                    break;

                case '3':
                    upca.Append(middle, 0, 3);
                    upca.Append("00000");
                    upca.Append(middle, 3, 2);
                    break;

                case '4':
                    upca.Append(middle, 0, 4);
                    upca.Append("00000");
                    upca.Append(middle[4]);
                    break;
            }

            // An eighth character is carried over as the UPC-A check digit, which gives 12 digits.
            if (upce.Length >= 8)
            {
                upca.Append(upce[7]);
            }

            return upca.ToString();
        }
    }
}
