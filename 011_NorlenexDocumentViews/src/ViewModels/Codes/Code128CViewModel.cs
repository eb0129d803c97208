/*
 * Accepts only non-empty, even-length strings of ASCII digits and turns them into a path geometry
 * through the shared barcode factory. IsValid is overridden here with a text check, so validity no
 * longer depends on whether a geometry was produced.
 */
namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// Code 128C码的ViewModel
    /// </summary>
    public class Code128CViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.Code_128C;

        public override Avalonia.Media.Geometry GetGeometry()
        {
            // Invalid text short-circuits to null before the factory is called.
            if (!IsValid)
            {
                return null;
            }
            return Models.BarCodes.BarCodeFactory.GetPathGeometry(new Models.BarCodes.BarCode()
            {
                System = Norlenex.BarCodes.BarCodeSystem.Code_128,
                Text = Parent.Text
            },
            500, 100);
        }

        /// <summary>
        /// 判断字符是否有效
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Parent.Text))
                {
                    return false;
                }
                string str = Parent.Text;
                foreach (var c in str)
                {
                    if (c < '0' || c > '9')
                    {
                        return false;
                    }
                }
                // Digits form pairs, so an odd count fails: "1234" passes, but "123" is rejected
                // here.
                if (Parent.Text.Length % 2 != 0)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
