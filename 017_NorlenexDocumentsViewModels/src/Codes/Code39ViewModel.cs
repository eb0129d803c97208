/*
 * Two geometry-based view models that differ only in CodeSystem. Each is valid when BarCodeFactory
 * returns a geometry for the current text.
 */
using Codes.BarCodes;

namespace Norlenex.Documents.ViewModels.Codes
{

    /// <summary>
    /// 39码
    /// </summary>
    public class Code39ViewModel : DefaultBarCodeDetailViewModel
    {
        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_Code39;
            }
        }
    }

    /// <summary>
    /// 93码
    /// </summary>
    public class Code93ViewModel : DefaultBarCodeDetailViewModel
    {
        public override BarCodeSystem CodeSystem
        {
            get
            {
                return BarCodeSystem.BarCode_Code93;
            }
        }
    }
}
