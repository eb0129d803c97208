/*
 * Turns a digit string into a bar pattern. Encode writes the three start elements, then five
 * elements per digit taken from _codes, then the three end elements. An element byte of 0 becomes
 * one black module and a nonzero byte becomes three. A white module follows every element except
 * the very last one.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.BarCodes
{
    public class Code25 : BarCode
    {
        protected byte[] _startCodes = new byte[] { 1, 1, 0 };
        protected byte[] _endCodes = new byte[] { 1, 0, 1 };
        /// <summary>
        /// The row index is the digit. Every row holds exactly two wide elements, so each digit
        /// takes 3×2 + 2×4 = 14 modules.
        /// </summary>
        protected byte[][] _codes = new byte[][]{
             new byte[]{ 0 , 0 , 1 , 1 , 0 }    ,
             new byte[]{ 1 , 0 , 0 , 0 , 1 }    ,
             new byte[]{ 0 , 1 , 0 , 0 , 1 }    ,
             new byte[]{ 1 , 1 , 0 , 0 , 0 }    ,
             new byte[]{ 0 , 0 , 1 , 0 , 1 }    ,
             new byte[]{ 1 , 0 , 1 , 0 , 0 }   ,
             new byte[]{ 0 , 1 , 1 , 0 , 0 }   ,
             new byte[]{ 0 , 0 , 0 , 1 , 1 }   ,
             new byte[]{ 1 , 0 , 0 , 1 , 0 }    ,
             new byte[]{ 0 , 1 , 0 , 1 , 0 }
        };

        public Code25(string text) : base(text) { }

        public override bool[] Encode()
        {
            List<bool> result = new List<bool>();
            //start code
            Encode(_startCodes, result);

            string numberString = Text;
            for (int i = 0; i < numberString.Length; i++)
            {
                char c = numberString[i];
                // Digits map to rows by c - '0'. Encode does no digit check of its own; IsValid is
                // what rejects text that is not all digits.
                int cNumber = c - '0';
                byte[] code = _codes[cNumber];
                Encode(code, result);
            }
            //end code
            Encode(_endCodes, result, true);
            return result.ToArray();
        }

        /// <summary>
        /// With isLastCode set, the trailing space is dropped. The start code is therefore 4 + 4 +
        /// 2 = 10 modules and the end code 4 + 2 + 3 = 9, so n digits give 19 + 14n modules in
        /// total.
        /// </summary>
        protected virtual void Encode(byte[] data, List<bool> result, bool isLastCode = false)
        {
            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                Encode(b, result);
                //Add a blank space behind a code, except if it's the last code
                if (!isLastCode || (i != data.Length - 1))
                    result.Add(false);
            }
        }

        protected virtual void Encode(byte data, List<bool> result)
        {
            if (data == 0)
            {
                result.Add(true);
            }
            else
            {
                result.Add(true);
                //thick
                result.Add(true);
                result.Add(true);
            }
        }

        public override bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Text)) return false;

            //only contains digits
            foreach (var c in Text)
            {
                if (c < '0' || c > '9') return false;
            }

            return true;
        }
    }
}
