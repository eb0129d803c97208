namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// Code93码的ViewModel
    /// </summary>
    public class Code93ViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.Code_93;
    }
}
