/*
 * Encodes supplement digits. Encode asks the subclass for one parity flag per digit and writes the
 * 1011 start bars. It then writes each digit in left-odd or left-even form, with a 01 separator
 * between digits.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.BarCodes
{
    public abstract class EANSupplementBase  :EAN
    {
         protected static readonly bool[] _startBars = new bool[]{ 
                    true , false , true , true };
        protected static readonly bool[] _splitBars = new bool[]{
                    false , true };

        protected abstract bool[] GetOddOrEven(string numberString);

        public EANSupplementBase(string text)
            :base(text)
        { }

        public override int GetCheckSum()
        {
           // There is no check digit: this always returns 0, and Encode does not use it.
           return 0;
        }

        public override bool[] Encode()
        {
            string number = Text;
            bool[] parityPattern = GetOddOrEven(number);
            List<bool> result = new List<bool>();
            result.AddRange( _startBars );
            for (int i = 0; i < number.Length; i++)
            {
                int n = int.Parse(number[i].ToString());
                if (parityPattern[i])
                {
                    result.AddRange(GetLeftOddEncoding(n));
                }
                else
                {
                    result.AddRange(GetLeftEvenEncoding(n));
                }
                // No separator follows the last digit, so two digits give 4 + 7 + 2 + 7 = 20
                // modules.
                if (i < number.Length - 1)
                    result.AddRange(_splitBars);
            }
            return result.ToArray();
        }        
    }
}
