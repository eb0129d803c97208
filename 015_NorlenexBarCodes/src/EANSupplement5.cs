namespace Norlenex.BarCodes
{
    /// <summary>
    /// Five-digit add-on (prices and issue numbers); it carries no check digit of its own, the
    /// parity of its five digits encodes one.
    /// </summary>
    public class EANSupplement5 : EANSupplementBase
    {
        /// <summary>
        /// Parity of the five digits indexed by the check value, true for odd; row 0 is
        /// even, even, odd, odd, odd.
        /// </summary>
        protected static bool[][] _parityPattern = new bool[][]  {
            new bool[]{ false,false,true,true,true },
            new bool[]{ false,true,false,true,true },
            new bool[]{ false,true,true,false,true },
            new bool[]{ false,true,true,true,false },
            new bool[]{ true,false,false,true,true },
            new bool[]{ true,true,false,false,true },
            new bool[]{ true,true,true,false,false },
            new bool[]{ true,false,true,false,true },
            new bool[]{ true,false,true,true,false },
            new bool[]{ true,true,false,true,false } };

        public EANSupplement5(string text)
            : base(text)
        { }

        protected override bool[] GetOddOrEven(string numberString)
        {
            return GetParity(numberString);
        }

        /// <summary>
        /// Check value: 3 × (digits 1, 3, 5) + 9 × (digits 2, 4), mod 10; "52495" gives 141, so 1.
        /// </summary>
        internal static bool[] GetParity(string numberString)
        {
            int sum = 0;
            for (int i = 0; i < 5; i++)
            {
                sum += (numberString[i] - '0') * (i % 2 == 0 ? 3 : 9);
            }
            return _parityPattern[sum % 10];
        }

        public override bool IsValid()
        {
            string text = Text;
            if (string.IsNullOrWhiteSpace(text) || text.Length != 5) return false;

            foreach (var c in text)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }
    }
}
