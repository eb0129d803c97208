namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// 39码ViewModel
    /// </summary>
    public class Code39ViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.Code_39;
    }
}
