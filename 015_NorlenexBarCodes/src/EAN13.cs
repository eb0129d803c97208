/*
 * Builds the 95-module EAN-13 pattern. Encode first checks that the text has at least 12 digits.
 * It then verifies a given 13th check digit or appends the one GetCheckSum computes. Finally it
 * lays out the start pattern, six left digits, the middle pattern, six right digits and the end
 * pattern. IsValid applies the same length, digit and check-digit rules without throwing.
 */
using System;
using System.Collections.Generic;

namespace Norlenex.BarCodes
{
    public class EAN13 : EAN
    {
        /// <summary>
        /// 3 + 6×7 + 5 + 6×7 + 3 = 95 modules.
        /// </summary>
        public const int BarCount = 95;

        public EAN13(string text)
            : base(text)
        { }

        public override bool[] Encode()
        {
            #region Hack for a quick fix, ean13 may have one more digit than 13
            string text = Text;
            if (string.IsNullOrWhiteSpace(text) || text.Length < 12) throw new Exception("Invalid Number");
            foreach (var c in text)
            {
                if (c < '0' || c > '9') throw new Exception("Invalid Number");
            }
            int checkSum = 0;
            //13 length : get checksum by first 12 
            if (text.Length == 13)
            {
                // GetCheckSum reads Text, not the local copy, and always uses its first 12
                // characters.
                checkSum = GetCheckSum();
                //invalid check sum
                if (checkSum != int.Parse(text[12].ToString()))
                {
                    throw new Exception("Invalid Check Sum");
                }
            }
            else
            {
              
                checkSum =GetCheckSum();
                // Any length other than 13 (and at least 12) gets the computed digit appended;
                // only the first 13 characters are drawn.
                text += checkSum.ToString();

            }
            #endregion

            bool[] result = new bool[BarCount];
            // The leading digit is not drawn; it only selects the parity pattern of the next six.
            // With a leading 0, all six flags are true, so all six use left-odd codes.
            bool[] oddOrEven = GetOddOrEvenFlag(text);
            int codePos = 0;
            _startPattern.CopyTo(result, 0);
            codePos += _startPattern.Length;

            for (int i = 0; i < oddOrEven.Length; i++)
            {
                bool ooe = oddOrEven[i];
                // The index is i + 1 because index 0 is the leading digit, which is carried only
                // by the parity.
                int number = int.Parse(text[i + 1].ToString());
                bool[] code = null;
                if (ooe)
                {
                    code = GetLeftOddEncoding(number);
                }
                else
                {
                    code = GetLeftEvenEncoding(number);
                }
                code.CopyTo(result, codePos);
                codePos += code.Length;
            }

            //middle
            _middlePattern.CopyTo(result, codePos);
            codePos += _middlePattern.Length;


            // Indices 7 to 12, the last being the check digit, use right encoding.
            for (int i = 7; i < 13; i++)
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
            // Substring throws if Text is shorter than 12 characters, which is why Encode and
            // IsValid check the length first.
            string text= Text.Substring(0, 12);
            return GetStandardUPCEANChecksum(text).Value;
        }

        public override bool IsValid()
        {
            string text = Text;
            
            if (string.IsNullOrWhiteSpace(text)) return false;
            //Incomplete data
            if (text.Length < 12) return false;
            //It's too long
            if (text.Length > 13) return false;

            //check digit
            foreach (var c in text)
            {
                if (c < '0' || c > '9') return false;
            }

            int checkSum = 0;
            //only 13 length is valid, because we know the 12 length is valid
            //13 length : get checksum by first 12 
            if (text.Length == 13)
            {
                checkSum = GetCheckSum();
                //invalid check sum
                if (checkSum != int.Parse(text[12].ToString()))
                {
                    return false;
                }
            }
            return true;
        }
    }

}
