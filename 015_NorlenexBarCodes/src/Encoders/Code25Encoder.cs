namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// 2-of-5 numeric code through the encoder interface; the modules are those of Code25.
    /// </summary>
    public class Code25Encoder : EncoderBase
    {
        public override bool[] Encode()
        {
            return new Code25(Text).Encode();
        }

        public override bool IsValid()
        {
            return new Code25(Text).IsValid();
        }
    }
}
