/*
 * Supplies the EAN_13 system and a 13-digit default text to the inherited factory path. Validity
 * stays the inherited check that a geometry was produced.
 */
namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// EAN13码的ViewModel
    /// 总长度=1+6+5+7=1+6+5+1+6=19mm
    /// </summary>
    public class EAN13ViewModel : DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.EAN_13;

        public override string DefaultText => "1234567800004";

    }
}
