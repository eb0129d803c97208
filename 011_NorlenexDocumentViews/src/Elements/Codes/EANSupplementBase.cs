/*
 * Base for EAN add-on symbols. Each subclass supplies the odd/even map for its digits and the
 * checksum is fixed at 0. Encode lays out the start bars, then one left-hand pattern per digit,
 * chosen as odd or even by that map, with split bars between the digits.
 */
using System.Linq;

namespace Norlenex.Document.Views.Elements.Codes
{
    //修补代码条形码EAN2和EAN5的基类
    public abstract class EANSupplementBase : EAN
    {
        //开始，分割的体表符
        protected static readonly bool[] _startBars = new[] { true, false, true, true };
        protected static readonly bool[] _splitBars = new[] { false, true };

        //获取数字序列奇偶标志的算法，子类需要实现这个算法
        protected abstract bool[] GetOddOrEven(string numberString);

        public EANSupplementBase(string text) : base(text)
        {
        }

        //修补代码没有校验位
        public override int GetCheckSum()
        {
            return 0;
        }

        //编码代码串
        public override bool[] Encode()
        {
            var b = this.Text;
            var map = GetOddOrEven(b);
            var list = new System.Collections.Generic.List<bool>();
            list.AddRange(_startBars);
            for (var i = 0; i < b.Length; i++)
            {
                // Every character must be a digit, or int.Parse throws, and the map needs at least
                // one entry per character.
                var num = int.Parse(b[i].ToString());
                if (map[i])
                {
                    list.AddRange(GetLeftOddEncoding(num));
                }
                else
                {
                    list.AddRange(GetLeftEvenEncoding(num));
                }

                // No split follows the last digit, so two digits give start, digit, split, digit.
                if (i < b.Length - 1)
                {
                    list.AddRange(_splitBars);
                }
            }

            return list.ToArray();
        }
    }
}
