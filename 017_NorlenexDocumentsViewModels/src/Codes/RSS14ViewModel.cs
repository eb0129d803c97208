/*
 * RSS-14 view model. It validates through Norlenex.BarCodes.RSS14 and encodes the same type into a
 * bit matrix, which is then converted to a path geometry.
 */
using System.Windows.Media;
using Codes;
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class RSS14ViewModel : DefaultBarCodeDetailViewModel
    {
        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_RSS14;
            }
        }

        public override bool IsValid
        {
            get
            {
                return new Norlenex.BarCodes.RSS14(Parent.Text).IsValid();
            }
        }

        #region Overrides of DefaultBarCodeDetailViewModel

        public override string DefaultText
        {
            get
            {
                return "12345678901231";
            }
        }

        /// <summary>
        /// Returns null for invalid text, leaving Geometry null. An RSS14 object is created twice:
        /// once in IsValid and once here for encoding.
        /// </summary>
        public override Geometry GetGeometry()
        {
            if (!IsValid)
            {
                return null;
            }
            var bits =  new Norlenex.BarCodes.RSS14(Parent.Text).Encode();
            return new BitMatrixToPathGeometryConverter().ToPathGeometry(bits);

        }
        #endregion
    }
}
