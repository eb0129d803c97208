/*
 * A two-digit supplement whose digit parities come from the number modulo 4; the encoding itself
 * is inherited from EANSupplementBase.
 */
namespace Norlenex.BarCodes
{
    /// <summary>
    /// Supplemental barcode
    /// used with magazines'publication numbers
    /// </summary>
    public class EANSupplement2 : EANSupplementBase
    {
        /// <summary>
        /// Row 3 is new bool[2], which is all false, so both digits are even.
        /// </summary>
        protected static bool[][] _parityPattern = new bool[][]  {
            new bool[]{ true,true },
            new bool[]{ true,false },
            new bool[]{ false,true },
            new bool[2] };

        public EANSupplement2(string text)
            : base(text)
        { }

        protected override bool[] GetOddOrEven(string numberString)
        {
            return GetParity(numberString);
        }

        internal static bool[] GetParity(string numberString)
        {
            int number = int.Parse(numberString);
            // For "13", 13 % 4 = 1 picks {true, false}: the first digit is odd and the second
            // even. int.Parse throws on non-numeric text.
            int parityCase = number % 4;
            return _parityPattern[parityCase];
        }

        public override bool IsValid()
        {
            string text = Text;
            if (string.IsNullOrWhiteSpace(text) || text.Length != 2) return false;

            //check digit
            foreach (var c in text)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }
    }
}
