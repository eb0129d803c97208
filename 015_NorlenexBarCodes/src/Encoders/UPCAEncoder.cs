/*
 * Treats UPC-A text as EAN-13 with a leading "0", passing encoding, validation and check digits to
 * a fresh EAN13Encoder. Eleven digits get a check digit appended; twelve have theirs verified.
 */
namespace Norlenex.BarCodes.Encoders
{
    public class UPCAEncoder : EAN13Encoder
    {
        public override bool[] Encode()
        {
            var encoder = new EAN13Encoder() { Text = "0" + Text };
            return encoder.Encode();
        }

        public override bool IsValid()
        {
            var encoder = new EAN13Encoder() { Text = "0" + Text };
            return encoder.IsValid();
        }

        public override int GetCheckSum()
        {
            var encoder = new EAN13Encoder() { Text = "0" + Text };
            return encoder.GetCheckSum();
        }

        public override double GetLength()
        {
            return 109;
        }
    }
}
