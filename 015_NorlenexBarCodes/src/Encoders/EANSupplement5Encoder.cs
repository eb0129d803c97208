namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// Five-digit add-on; parity and validation are those of EANSupplement5.
    /// </summary>
    public class EANSupplement5Encoder : EANSupplementBaseEncoder
    {
        protected override bool[] GetOddOrEven(string numberString)
        {
            return EANSupplement5.GetParity(numberString);
        }

        public override bool IsValid()
        {
            return new EANSupplement5(Text).IsValid();
        }
    }
}
