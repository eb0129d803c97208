/*
 * Builds the 67-module EAN-8 pattern. After the same digit checks as EAN-13, a given eighth digit
 * must match GetCheckSum, or else the computed one is appended. Four left-odd digits, the middle
 * pattern and four right digits then sit between the start and end patterns. There is no parity
 * selection, and IsValid accepts 7 or 8 digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.BarCodes
{
    public class EAN8 : EAN
    {
        /// <summary>
        /// 3 + 4×7 + 5 + 4×7 + 3 = 67 modules.
        /// </summary>
        public const int BarCount = 67;

        public EAN8(string text) : base(text) { }

        public override bool[] Encode()
        {
            #region Hack for a quick fix, ean8 may have one more digit than 7
            string text = Text;
            if (string.IsNullOrWhiteSpace(text) || text.Length < 7) throw new Exception("Invalid Number");
            foreach (var c in text)
            {
                if (c < '0' || c > '9') throw new Exception("Invalid Number");
            }

            int checkSum = 0;
            //8 length : get checksum by first 7 
            if (text.Length == 8)
            {
                checkSum = GetCheckSum();
                //invalid check sum
                if (checkSum != int.Parse(text.Last().ToString()))
                {
                    throw new Exception("Invalid Check Sum");
                }
            }
            else
            {
                
                checkSum = GetCheckSum();
                // Lengths other than 8 (and at least 7) get the digit appended; only indices 0 to
                // 7 are drawn.
                text += checkSum.ToString();

            }
            #endregion

            bool[] result = new bool[BarCount];

            int codePos = 0;
            _startPattern.CopyTo(result, 0);
            codePos += _startPattern.Length;

            // All four left digits use odd encoding, unlike EAN-13.
            for (int i = 0; i < 4; i++)
            {
                int number = int.Parse(text[i].ToString());
                bool[] code = GetLeftOddEncoding(number);
                code.CopyTo(result, codePos);
                codePos += code.Length;
            }

            //middle
            _middlePattern.CopyTo(result,codePos);
            codePos += _middlePattern.Length;


            // Indices 4 to 7 include the check digit as the last right-half code.
            for (int i = 4; i < 8; i++)
            {
                int number = int.Parse(text[i].ToString());
                bool[] code = GetRightEncoding(number);
                code.CopyTo(result, codePos);
                codePos += code.Length;
            }

            _endPattern.CopyTo(result, codePos);
            codePos += _endPattern.Length;

            return result;
        }

        public override int GetCheckSum()
        {
            // Reads Text directly and throws if it is shorter than 7 characters.
            string text = Text.Substring(0, 7);
            return GetStandardUPCEANChecksum (text).Value;
        }

        public override bool IsValid()
        {
            string text = Text;

            if (string.IsNullOrWhiteSpace(text)) return false;
            //Incomplete data
            if (text.Length < 7) return false;
            //It's too long
            if (text.Length > 8) return false; 

            //check digit
            foreach (var c in text)
            {
                if (c < '0' || c > '9') return false;
            }

            int checkSum = 0;
            //8 length : get checksum by first 7 
            if (text.Length == 8)
            {
                checkSum = GetCheckSum();
                //invalid check sum
                if (checkSum != int.Parse(text.Last().ToString()))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
