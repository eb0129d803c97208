/*
 * Encodes a 7- or 8-digit number as an array of 67 bools in the EAN-8 layout, and checks such
 * input. It follows the EAN-13 encoder but has no parity selection. Encode validates the digits
 * and appends or verifies the check digit computed from the first seven characters. It then copies
 * the start guard, four odd-set left digits, the middle guard, four right digits and the end guard
 * into a fixed array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.BarCodes.Encoders
{
    public class EAN8Encoder : EANEncoder
    {
        /// <summary>
        /// 67 = 3 start + 4×7 left + 5 middle + 4×7 right + 3 end.
        /// </summary>
        public const int BarCount = 67;

        public override bool[] Encode()
        {
            var code = Text;
            if (string.IsNullOrWhiteSpace(code) || code.Length < 7) throw new Exception("Invalid Number");
            foreach (var c in code)
                if (c < '0' || c > '9')
                    throw new Exception("Invalid Number");
            var sum = 0;
            if (code.Length == 8)
            {
                sum = GetCheckSum();
                if (sum != int.Parse(code.Last().ToString()))
                {
                    throw new Exception("Invalid Check Sum");
                }
            }
            else
            {
                sum = GetCheckSum();
                code += sum.ToString();
            }
            bool[] buf = new bool[BarCount];
            var i = 0;
            _startPattern.CopyTo(buf, 0);
            i += _startPattern.Length; //start pattern
            // Unlike EAN-13, every character is drawn here, including the first, and all four left
            // digits use the odd set.
            for (var j = 0; j < 4; j++)
            {
                var num1 = int.Parse(code[j].ToString());
                bool[] l = GetLeftOddEncoding(num1);
                l.CopyTo(buf, i);
                i += l.Length;
            }
            _middlePattern.CopyTo(buf, i);
            i += _middlePattern.Length;//middle pattern
            // Positions 4 to 7 include the check digit, which was appended above when Text had
            // seven digits.
            for (var j = 4; j < 8; j++)
            {
                var num1 = int.Parse(code[j].ToString());
                bool[] l = GetRightEncoding(num1);
                l.CopyTo(buf, i);
                i += l.Length;
            }
            _endPattern.CopyTo(buf, i);
            i += _endPattern.Length;//end pattern
            return buf;
        }

        public override int GetCheckSum()
        {
            var part = Text.Substring(0, 7);
            return GetStandardUPCEANChecksum(part).Value;
        }

        /// <summary>
        /// Returns false wherever Encode would throw. Seven digits pass without a check, eight
        /// digits need the last one to match, and more than eight fail.
        /// </summary>
        public override bool IsValid()
        {
            var code = Text;
            if (string.IsNullOrWhiteSpace(code) || code.Length < 7) return false;
            if (code.Length > 8)
                return false;
            foreach (var c in code)
                if (c < '0' || c > '9')
                    return false;
            var sum = 0;
            if (code.Length == 8)
            {
                sum = GetCheckSum();
                if (sum != int.Parse(code.Last().ToString()))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
