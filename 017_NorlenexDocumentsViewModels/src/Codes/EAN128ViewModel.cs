/*
 * EAN-128 view model rendered with BarCode_EAN128A. Its validity replaces the geometry check with
 * a character rule.
 */
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    public class EAN128ViewModel : DefaultBarCodeDetailViewModel
    {
        #region Overrides of BarCodeDetailViewModel

        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_EAN128A;
            }
        }

        /// <summary>
        /// Accepts any non-empty text whose characters are all below 0x80. The factory geometry is
        /// still built but is not consulted here.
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
