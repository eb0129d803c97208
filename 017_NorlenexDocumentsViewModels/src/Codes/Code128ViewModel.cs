/*
 * Plain Code 128 view model. Validity is a character check rather than the base class's geometry
 * check. The geometry comes from the inherited factory call with BarCode_Code128.
 */
using Codes;
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    /// <summary>
    /// 128码
    /// </summary>
    public class Code128ViewModel : DefaultBarCodeDetailViewModel
    {
        #region Overrides of DefaultBarCodeDetailViewModel

        public override string DefaultText
        {
            get { return "12345678"; }
        }

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_Code128;
            }
        }

        /// <summary>
        /// Any character at or above 0x80, that is outside 7-bit ASCII, rejects the text. Null or
        /// empty text is rejected too.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Parent.Text))
                {
                    return false;
                }
                var str = Parent.Text;
                foreach (var ch in str)
                {
                    if (ch >= 0x80)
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
