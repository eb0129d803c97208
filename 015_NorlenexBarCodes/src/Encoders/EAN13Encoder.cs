/*
 * Encodes a 12- or 13-digit number as an array of 95 bools in the EAN-13 layout, and checks such
 * input. Encode rejects empty or non-digit text. It appends the check digit from GetCheckSum to 12
 * digits, or verifies it when there are 13. It then copies the start guard, six left digits, the
 * middle guard, six right digits and the end guard into one array, using the static helpers of
 * EANEncoder.
 */
using System;
using System.Collections.Generic;

namespace Norlenex.BarCodes.Encoders
{
    public class EAN13Encoder : EANEncoder
    {
        /// <summary>
        /// 95 = 3 start + 6×7 left + 5 middle + 6×7 right + 3 end.
        /// </summary>
        public const int BarCount = 95;

        public override bool[] Encode()
        {
            var code = Text;
            if (string.IsNullOrWhiteSpace(code) || code.Length < 12) throw new Exception("Invalid Number");
            foreach (var c in code)
                if (c < '0' || c > '9')
                    throw new Exception("Invalid Number");
            var sum = 0;
            if (code.Length == 13)
            {
                sum = GetCheckSum();
                if (sum != int.Parse(code[12].ToString()))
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
            // The first digit is not drawn. It only selects which of the six left digits use the
            // odd set and which use the even set. For a first digit of 0, every flag is true, so
            // all six use the odd set.
            var flag = GetOddOrEvenFlag(code);
            var i = 0;
            _startPattern.CopyTo(buf, 0);
            i += _startPattern.Length; //start pattern
            for (var j = 0; j < flag.Length; j++)
            {
                var b = flag[j];
                // The left digits are code[1..6]; flag[j] belongs to code[j + 1].
                var num1 = int.Parse(code[j + 1].ToString());
                bool[] l = null;
                if (b)
                {
                    // Odd
                    l = GetLeftOddEncoding(num1);
                }
                else
                {
                    l = GetLeftEvenEncoding(num1);
                }
                l.CopyTo(buf, i);
                i += l.Length;
            }
            _middlePattern.CopyTo(buf, i);
            i += _middlePattern.Length;//middle pattern
            // The right digits code[7..12], which include the check digit, all use the right set.
            for (var j = 7; j < 13; j++)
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

        /// <summary>
        /// Reads only the first 12 characters of Text, so the check digit is recomputed from the
        /// stored text and not from Encode's extended local copy. For example, "123456789012" gives
        /// 8.
        /// </summary>
        public override int GetCheckSum()
        {
            var part = Text.Substring(0, 12);
            return GetStandardUPCEANChecksum(part).Value;
        }

        /// <summary>
        /// Applies the same checks as Encode but returns false instead of throwing, and also
        /// rejects more than 13 characters. Twelve digits pass without a check digit.
        /// </summary>
        public override bool IsValid()
        {
            var code = Text;
            if (string.IsNullOrWhiteSpace(code) || code.Length < 12) return false;
            if (code.Length > 13)
                return false;
            foreach (var c in code)
                if (c < '0' || c > '9')
                    return false;
            var sum = 0;
            if (code.Length == 13)
            {
                sum = GetCheckSum();
                if (sum != int.Parse(code[12].ToString()))
                {
                    return false;
                }
            }
            return true;
        }
        public override double GetLength()
        {
            return 102;
        }
    }
}
