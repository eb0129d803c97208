/*
 * Handles UPC-A by prefixing a 0 and handing encoding, validation and the checksum to an internal
 * EAN13 built from that text.
 */
namespace Norlenex.Document.Views.Elements.Codes
{
    public class UPCA : EAN13
    {
        EAN13 _ean13;

        public UPCA(string text)
                : base(text)
        {
            _ean13 = new EAN13("0" + text);
        }

        public override bool[] Encode()
        {
            return _ean13.Encode();
        }

        public override bool IsValid()
        {
            return _ean13.IsValid();
        }

        public override int GetCheckSum()
        {
            return _ean13.GetCheckSum();
        }
    }
}
