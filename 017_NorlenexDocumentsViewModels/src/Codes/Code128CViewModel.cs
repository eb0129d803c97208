/*
 * Code 128C view model that accepts only non-empty, even-length digit strings and draws them
 * through BarCodeFactory.
 */
using System.Windows.Media;
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{
    /// <summary>
    /// 128C码
    /// </summary>
    public class Code128CViewModel : DefaultBarCodeDetailViewModel
    {
        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_Code128CUnChecked;
            }
        }

        /// <summary>
        /// Returns null when the text is invalid. The BarCode passed to the factory uses
        /// BarCode_Code128 as its system, not the BarCode_Code128CUnChecked value reported by
        /// CodeSystem.
        /// </summary>
        public override Geometry GetGeometry()
        {
            if (!IsValid)
            {
                return null;
            }
            var barCode = new BarCode
                              {
                                  System = BarCodeSystem.BarCode_Code128,
                                  Text = Parent.Text
                              };
            return BarCodeFactory.GetPathGeometry(barCode, 500, 100);
        }

        /// <summary>
        /// Even length is required on top of the digit rule: "1234" passes, while "123" and "12a4"
        /// fail. Validity here does not depend on Geometry.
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
                    if (ch < '0' || ch > '9')
                    {
                        return false;
                    }
                }
                if (Parent.Text.Length%2 != 0)
                {
                    return false;
                }
                return true;
            }
        }

    }
}
