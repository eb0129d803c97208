/*
 * Code 128 with character set A. The text must pass the inherited ASCII check and contain no
 * lowercase a–z. The geometry is encoded locally into a bit matrix instead of going through
 * BarCodeFactory.
 */
using System.Windows.Media;
using Codes;
using Codes.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class Code128AViewModel : Code128ViewModel
    {
        #region Overrides of Code128ViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_Code128A;
            }
        }

        /// <summary>
        /// Returns null for invalid text, which leaves Geometry null. Otherwise it encodes with
        /// CharSet A and converts the resulting bit matrix to a path geometry.
        /// </summary>
        public override Geometry GetGeometry()
        {
            if (!IsValid)
            {
                return null;
            }
            var barCode = new Code128(Parent.Text)
                              {
                                  CharSet = Code128CharSet.A
                              };

            var bits = barCode.Encode();
            return new BitMatrixToPathGeometryConverter().ToPathGeometry(bits);
        }

        /// <summary>
        /// Adds to Code128ViewModel's check: any lowercase ASCII letter rejects the text. For
        /// example, "AB12" passes and "Ab12" fails.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (!base.IsValid)
                {
                    return false;
                }
                var str = Parent.Text;
                foreach (var ch in str)
                {
                    if (ch >= 'a' && ch <= 'z')
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion
    }
}
