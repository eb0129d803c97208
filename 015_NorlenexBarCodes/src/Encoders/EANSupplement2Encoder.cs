namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// Two-digit add-on; parity and validation are those of EANSupplement2.
    /// </summary>
    public class EANSupplement2Encoder : EANSupplementBaseEncoder
    {
        protected override bool[] GetOddOrEven(string numberString)
        {
            return EANSupplement2.GetParity(numberString);
        }

        public override bool IsValid()
        {
            return new EANSupplement2(Text).IsValid();
        }
    }
}
