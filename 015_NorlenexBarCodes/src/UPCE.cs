/*
 * Encodes UPC-E. IsValid accepts 7 or 8 digits starting with 0 or 1. GetCheckSum computes the
 * check digit of the UPC-A expansion produced by convertUPCEtoUPCA. Encode uses that digit to
 * choose the odd/even pattern of the six data digits rather than drawing it as a separate
 * character.
 */
namespace Norlenex.BarCodes
{
    #region using directives

    using System;
    using System.Linq;

    #endregion

    /// <summary>
    /// UPCE
    /// </summary>
    public class UPCE : EAN
    {
        #region Constructors

        public UPCE(String text)
            : base(text)
        {
        }

        #endregion

        #region Methods

        public override bool[] Encode()
        {
            String text = Text;
            // Only characters 1-6 are drawn; the check digit is carried by the parity row chosen
            // from the computed checksum, even when an eighth digit is present in the text.
            int checksum = GetCheckSum();
            if (text.Length == 7)
            {
                text += checksum.ToString();
            }

            int number_system = text.First() - '0';
            bool[] oddOrEvenPattern = _s0_OddOrEvenFlags[checksum];
            // Number system 1 uses the complement of the system-0 flags.
            bool invert = (number_system == 1);

            var lbits = new System.Collections.Generic.List<bool>();
            lbits.AddRange(_startPattern);
            for (int i = 1; i <= 6; i++)
            {
                int n = Int32.Parse(text.Substring(i, 1));
                bool oddOrEven = oddOrEvenPattern[i - 1];
                if (invert)
                    oddOrEven = !oddOrEven;
                // A true flag selects the even left encoding.
                if (oddOrEven)
                    lbits.AddRange(GetLeftEvenEncoding(n));
                else
                    lbits.AddRange(GetLeftOddEncoding(n));
            }
            lbits.AddRange(_UPCEEndPattern);
            return lbits.ToArray();
        }

        public override bool IsValid()
        {
            if (String.IsNullOrWhiteSpace(Text))
                return false;

            if (Text.Length != 7 && Text.Length != 8) return false;

            // Only ASCII digits pass, which Int32.Parse and the char arithmetic in Encode depend
            // on.
            foreach (char x in Text)
            {
                if (x < '0') return false;
                if (x > '9') return false;
            }

            var firstChar = Text.First();
            if (firstChar != '0' &&
                firstChar != '1')
                return false;

            // validate the checksum
            if (Text.Length == 8)
            {
                int actual_checkdigit = (Text.Last() - '0');
                // The check digit is that of the UPC-A expansion, as GetCheckSum gives it.
                int? checkdigit = EAN.GetStandardUPCEANChecksum(convertUPCEtoUPCA(Text.Substring(0, 7)));
                if (!checkdigit.HasValue || checkdigit.Value != actual_checkdigit)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetCheckSum()
        {
            // Needs at least seven characters, and .Value throws InvalidOperationException when
            // the checksum routine returns null.
            return EAN.GetStandardUPCEANChecksum(convertUPCEtoUPCA(Text.Substring(0, 7))).Value;

        }

        /// <summary>
        /// From Annex B in the standard - convert UPC-E to UPC-A
        /// </summary>
        /// <param name="upce"></param>
        /// <returns></returns>
        public static string convertUPCEtoUPCA(String upce)
        {
            // Builds 11 digits: the number system followed by the body expanded according to its
            // last digit, plus the eighth character when given. With system 0, body 123450 gives
            // 01200000345, 123453 gives 01230000045 and 123457 gives 01234500007.
            string numberBody = upce.Substring(1, 6);

            var result = new System.Text.StringBuilder(12);
            result.Append(upce[0]);
            var lastChar = numberBody[5];
            switch (lastChar)
            {
                case '0':
                case '1':
                case '2':
                    result.Append(numberBody, 0, 2);
                    result.Append(lastChar);
                    result.Append("0000");
                    result.Append(numberBody, 2, 3);
                    break;
                case '3':
                    result.Append(numberBody, 0, 3);
                    result.Append("00000");
                    result.Append(numberBody, 3, 2);
                    break;
                case '4':
                    result.Append(numberBody, 0, 4);
                    result.Append("00000");
                    result.Append(numberBody[4]);
                    break;
                default:
                    result.Append(numberBody, 0, 5);
                    result.Append("0000");
                    result.Append(lastChar);
                    break;
            }

            if (upce.Length >= 8)
            {
                result.Append(upce[7]);
            }
            return result.ToString();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Ten rows of six flags indexed by check digit 0-9; row 0 makes digits 1-3 even and 4-6
        /// odd for number system 0.
        /// </summary>
        protected static readonly bool[][] _s0_OddOrEvenFlags =
                {
                    new[] {true, true, true, false, false, false}, new[] {true, true, false, true, false, false},
                    new[] {true, true, false, false, true, false}, new[] {true, true, false, false, false, true},
                    new[] {true, false, true, true, false, false}, new[] {true, false, false, true, true, false},
                    new[] {true, false, false, false, true, true}, new[] {true, false, true, false, true, false},
                    new[] {true, false, true, false, false, true}, new[] {true, false, false, true, false, true}
                };

        /// <summary>
        /// Six alternating modules beginning with false, appended after the sixth data digit.
        /// </summary>
        protected static readonly bool[] _UPCEEndPattern = new[]
                                                               {
                                                                   false, true, false, true, false, true
                                                               };

        #endregion

    }
}
