/*
 * Encodes UPC-A by prepending a zero and passing encoding, validation and the check digit to an
 * EAN13 built from that text.
 */
namespace Norlenex.BarCodes
{
    /// <summary>
    /// UPCA
    /// </summary>
    public class UPCA : EAN13
    {
        #region Fields

        private EAN13 _ean13;

        #endregion

        #region Constructors

        public UPCA(string text)
            : base(text)
        {
            // The base still receives the unprefixed text; only _ean13 sees the leading zero.
            _ean13 = new EAN13("0" + text);
        }

        #endregion

        #region Methods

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

        #endregion

    }
}
