using System;
using System.Collections.Generic;

namespace Norlenex.BarCodes
{
    /// <summary>
    /// Code 128 written in the one character set given by CharSet: start symbol, one symbol per
    /// character (per digit pair in set C), the modulo-103 check symbol and the stop symbol. Each
    /// symbol is three bars and three spaces over 11 modules; the stop adds a final 2-module bar.
    /// </summary>
    public class Code128 : BarCode
    {
        /// <summary>
        /// Bar and space widths of the symbol values 0..105 (103, 104 and 105 start sets A, B and
        /// C), then the stop symbol.
        /// </summary>
        private static readonly string[] _patterns = {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "2331112" };

        private const int StartA = 103;
        private const int Stop = 106;

        public Code128(string text)
            : base(text)
        { }

        public Code128CharSet CharSet { get; set; }

        public override bool[] Encode()
        {
            if (!IsValid()) throw new Exception("Invalid Text");

            List<int> values = new List<int>();
            values.Add(StartA + (int)CharSet);
            if (CharSet == Code128CharSet.C)
            {
                for (int i = 0; i < Text.Length; i += 2)
                {
                    values.Add(int.Parse(Text.Substring(i, 2)));
                }
            }
            else
            {
                foreach (char c in Text)
                {
                    // Set A puts the control characters 0..31 after the upper-case range.
                    values.Add(CharSet == Code128CharSet.A && c < 32 ? c + 64 : c - 32);
                }
            }

            // The start symbol weighs 1, as does the first data symbol, then 2, 3, ...
            int sum = values[0];
            for (int i = 1; i < values.Count; i++)
            {
                sum += values[i] * i;
            }
            values.Add(sum % 103);
            values.Add(Stop);

            List<bool> result = new List<bool>();
            foreach (int value in values)
            {
                bool bar = true;
                foreach (char width in _patterns[value])
                {
                    for (int i = 0; i < width - '0'; i++)
                    {
                        result.Add(bar);
                    }
                    bar = !bar;
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Set A takes ASCII 0..95, set B 32..127 and set C an even count of digits.
        /// </summary>
        public override bool IsValid()
        {
            string text = Text;
            if (string.IsNullOrEmpty(text)) return false;
            if (CharSet == Code128CharSet.C && text.Length % 2 != 0) return false;

            foreach (var c in text)
            {
                switch (CharSet)
                {
                    case Code128CharSet.A:
                        if (c > 95) return false;
                        break;
                    case Code128CharSet.B:
                        if (c < 32 || c > 127) return false;
                        break;
                    default:
                        if (c < '0' || c > '9') return false;
                        break;
                }
            }
            return true;
        }
    }
}
