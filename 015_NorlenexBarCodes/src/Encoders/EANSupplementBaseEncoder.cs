/*
 * Base class for short add-on symbols. Encode writes the start bars, then each digit in the odd or
 * even set chosen by the subclass's GetOddOrEven, with a two-element separator between digits but
 * not after the last. Two digits give 4 + 7 + 2 + 7 = 20 elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.BarCodes.Encoders
{
    public abstract class EANSupplementBaseEncoder : EANEncoder
    {
        protected static readonly bool[] _startBars = new bool[] { true, false, true, true };
        protected static readonly bool[] _splitBars = new bool[] { false, true };

        public override int GetCheckSum()
        {
            // Always returns 0, and Encode never appends a check digit here.
            return 0;
        }

        public override bool[] Encode()
        {
            var code = Text;
            var flag = GetOddOrEven(code);
            var list = new List<bool>();
            list.AddRange(_startBars);
            for (var i = 0; i < code.Length; i++)
            {
                var num = int.Parse(code[i].ToString());
                if (flag[i])
                {
                    list.AddRange(GetLeftOddEncoding(num));
                }
                else
                {
                    list.AddRange(GetLeftEvenEncoding(num));
                }
                if (i < code.Length - 1)
                {
                    list.AddRange(_splitBars);
                }
            }
            return list.ToArray();
        }

        protected abstract bool[] GetOddOrEven(string numberString);
    }
}
